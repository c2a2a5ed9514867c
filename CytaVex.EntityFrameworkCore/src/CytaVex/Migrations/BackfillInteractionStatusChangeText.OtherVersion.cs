using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;



#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class BackfillInteractionStatusChangeText : Migration
    {
        // CrmLeadStage en base : Lead=0, Contacted=1, Qualified=2, Negotiating=3, Client=4, Lost=5
        private static readonly (string Name, int Value)[] Stages =
        {
            ("Lead", 0), ("Contacted", 1), ("Qualified", 2),
            ("Negotiating", 3), ("Client", 4), ("Lost", 5),
        };
    }
}
