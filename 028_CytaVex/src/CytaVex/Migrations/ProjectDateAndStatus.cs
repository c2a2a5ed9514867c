using Microsoft.EntityFrameworkCore;

using Microsoft.EntityFrameworkCore.Infrastructure;

using CytaVex;

#nullable disable

namespace CytaVex.Migrations;

public partial class ProjectDateAndStatus : global::Microsoft.EntityFrameworkCore.Migrations.Migration
{
}
