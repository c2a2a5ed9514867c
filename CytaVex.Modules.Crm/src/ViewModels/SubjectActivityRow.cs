/*
 * Adapts an interaction record for the activity thread. It adds an author name that falls back to
 * empty and gray chip resource keys.
 */
using CytaVex.Apps.Module.Crm.Models;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Crm.Dtos;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>One entry of a subject's activity thread.</summary>
public sealed class SubjectActivityRow(PartyInteractionDto dto) : PartyInteractionModel(dto)
{
    public string AuthorName => PerformedByName ?? string.Empty;
    public string SystemChipBgKey => ChipPalette.Soft("GrayBrush");
    public string SystemChipFgKey => ChipPalette.Strong("GrayBrush");
}
