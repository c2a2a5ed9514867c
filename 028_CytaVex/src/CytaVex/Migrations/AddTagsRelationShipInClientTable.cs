using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CytaVex.EntityFrameworkCore;

namespace CytaVex.Migrations
{
    public partial class AddTagsRelationShipInClientTable : Migration
    {
        
    }
}
