using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Platform.Data;
#nullable disable

namespace CytaVex.Migrations
{
    public partial class AgendaTableSkeletonAdded : Migration
    {

    }
}
