using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations;
public partial class ChatEntryActions : Migration { public ChatEntryActions() { } }
