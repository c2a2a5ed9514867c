using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations;

/// <summary>
/// Généralise les interactions à toutes les parties.
/// </summary>
public partial class GeneralizeInteractionsToParties : Migration
{
    // Les 24 colonnes reportées.
    private const string CarriedColumns = """
        [Id], [ClientId], [Type], [Direction], [Outcome], [Subject], [Notes],
        [OccurredAt], [DurationMinutes], [FollowUpDate], [FollowUpNote],
        [IsFollowUpCompleted], [PerformedByUserId], [IsSystemGenerated],
        [PreviousStatus], [NewStatus], [CreationTime], [CreatorUserId],
        [LastModificationTime], [LastModifierUserId], [IsDeleted],
        [DeletionTime], [DeleterUserId], [CompanyId]
        """;
}
