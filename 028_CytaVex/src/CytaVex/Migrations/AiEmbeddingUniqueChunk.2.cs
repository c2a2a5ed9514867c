using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations;

[global::Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(global::CytaVex.EntityFrameworkCore.PlatformDbContext))]
[Migration("20260827164923_AiEmbeddingUniqueChunk")]
public partial class AiEmbeddingUniqueChunk : Migration
{
}
