#pragma warning disable CS8981
using Microsoft.EntityFrameworkCore.Migrations;

namespace cytaVex.Migrations;

public partial class ScheduleApartmentNullabilityFix : Migration
{
}
