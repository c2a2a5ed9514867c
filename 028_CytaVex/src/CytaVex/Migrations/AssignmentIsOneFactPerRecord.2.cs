namespace CytaVex.Migrations;

[Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
[Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20260922203205_AssignmentIsOneFactPerRecord")]
public partial class AssignmentIsOneFactPerRecord : Microsoft.EntityFrameworkCore.Migrations.Migration;
