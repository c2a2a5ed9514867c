using CytaVex.Crm.Dtos;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>The follow-up to edit; null opens the editor on a new follow-up.</summary>
public sealed record FollowUpEditorContext(FollowUpDto? Edit = null);
