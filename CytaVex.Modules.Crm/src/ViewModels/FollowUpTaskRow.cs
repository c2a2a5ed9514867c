/*
 * Selectable row for a follow-up in a task list. It derives state, priority, source, assignee and
 * contact flags from its DTO using the same state and edit rules as the overview panel.
 */
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>
/// Only IsSelected raises change notifications; every other property is computed from the DTO,
/// which the row itself never writes.
/// </summary>
public sealed class FollowUpTaskRow : ReactiveObject
{
    public FollowUpTaskRow(FollowUpDto dto)
    {
        Dto = dto;
    }

    public FollowUpDto Dto { get; }

    [Reactive] public bool IsSelected { get; set; }

    public bool IsCompleted => Dto.IsCompleted;

    public bool CanEdit => !Dto.IsSystemGenerated && !IsCompleted;

    public bool CanComplete => !IsCompleted;

    /// <summary>
    /// Completed outranks overdue, as in the overview panel.
    /// </summary>
    public string StateLabel => LanguageLocalizer.Instance[
        IsCompleted ? "FollowUpStateDone"
        : IsOverdue ? "FollowUpStateOverdue"
        : "FollowUpStateOpen"];

    public string StateBrushKey => IsCompleted ? "GreenBrush"
        : IsOverdue ? "RedBrush" : "BlueBrush";

    public string StateBgKey => ChipPalette.Soft(StateBrushKey);

    public string StateFgKey => ChipPalette.Strong(StateBrushKey);

    public string RecurrenceLabel => LanguageLocalizer.Instance["Repeat" + Dto.Recurrence];

    /// <summary>
    /// Has a public setter and gets no value in the constructor, so it stays null until assigned.
    /// </summary>
    public ReactiveCommand<object, Unit>? SnoozeCommand { get; set; }

    public string PartyName => Dto.PartyName;

    public bool IsRentalSource => FollowUpSource.IsRental(Dto);

    public bool IsFinancingSource => FollowUpSource.IsFinancing(Dto);

    public string Note => Dto.Note;

    public bool HasNote => !string.IsNullOrWhiteSpace(Dto.Note);

    public string? Phone => Dto.PartyPhone;

    public bool IsOverdue => Dto.IsOverdue;

    public bool IsRecurring => Dto.Recurrence != FollowUpRecurrence.None;

    public string DueText => Dto.DueDate.ToString("dd MMM", LanguageLocalizer.Instance.Culture);

    /// <summary>
    /// A blank or missing responsible name shows the localized Unassigned text instead.
    /// </summary>
    public string ResponsibleName => !string.IsNullOrWhiteSpace(Dto.ResponsibleName)
        ? Dto.ResponsibleName!
        : LanguageLocalizer.Instance["Unassigned"];

    public string PriorityLabel => LanguageLocalizer.Instance[Dto.Priority.ToString()];

    public bool IsHighPriority => Dto.Priority == FollowUpPriority.High;

    public string PartyLabel => LanguageLocalizer.Instance[
        Dto.PartyType == PartyType.Supplier ? "Supplier" : "Client"];

    public string StatusLabel => Dto.PartyType == PartyType.Supplier
        ? LanguageLocalizer.Instance[((SupplierStatus)Dto.Status).ToString()]
        : LanguageLocalizer.Instance[((ClientStatus)Dto.Status).ToString()];

    /// <summary>
    /// Unlike the overview panel, this does not check whether the follow-up still exists; a client
    /// party and a non-blank phone are enough.
    /// </summary>
    public bool CanMessage => Dto.PartyType == PartyType.Client && !string.IsNullOrWhiteSpace(Dto.PartyPhone);
}
