using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

namespace CytaVex.Migrations;

public partial class AiChatHistory : Migration
{
}
