#nullable enable
using System;
using System.Reactive;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using CytaVex.Commercial;
using CytaVex.Financing;
using CytaVex.Formatting;
using CytaVex.Modules.Financing.Services;

namespace CytaVex.Modules.Financing.ViewModels;

/// <summary>
/// Payload of the Liaison Bancaire detail screen: the id of the file being
/// followed.
/// </summary>
public sealed record CreditFileDetailContext(Guid FileId);

/// <summary>
/// Only IsDisbursing and ReceivedText change after creation. They hold the row's disbursement
/// input.
/// </summary>
public sealed class TrancheRow : ReactiveObject
{
    public CreditTrancheDto Dto { get; }
    public string Label { get; }
    public string AmountText { get; }
    public bool IsDisbursed { get; }
    public string DisbursedText { get; }
    public bool HasExcess { get; }
    public string ExcessText { get; }
    public bool IsAwaitingMilestone { get; }
    public string MilestoneName { get; }
    public bool WasCancelled { get; }
    [Reactive] public bool IsDisbursing { get; set; }
    [Reactive] public string ReceivedText { get; set; } = string.Empty;
}

/// <summary>
/// One selectable target of the payment schedule.
/// </summary>
public sealed class ScheduleTargetRow : ReactiveObject
{
    public ScheduleTargetRow(ScheduleTargetDto dto)
    {
        Dto = dto;
        // Text and IsPaid are fixed from the DTO when the row is built. Only IsSelected changes
        // later.
        Text = $"{FrenchTypography.PercentCompact(dto.Percentage)} — {Money.Format(dto.Amount)}";
        IsPaid = dto.IsPaid;
    }
    public ScheduleTargetDto Dto { get; }
    /// <summary>"10 % — 40 000,00 €".</summary>
    public string Text { get; }
    /// <summary>La banque a déjà versé ce palier.</summary>
    public bool IsPaid { get; }
    [Reactive] public bool IsSelected { get; set; }
}

/// <summary>
/// One disbursement plan row under input: the free label ("Signature", "Dalle
/// 2e", "Finition"…) and the milestone it triggers.
/// </summary>
public sealed class PlanRowInput : ReactiveObject
{
    [Reactive] public string Label { get; set; } = string.Empty;
    [Reactive] public string AmountText { get; set; } = string.Empty;
    [Reactive] public ConstructionMilestone? Milestone { get; set; }
}

/// <summary>
/// Only IsWaiving and ReasonInput change after creation. They hold the in-progress waiver input for
/// this document.
/// </summary>
public sealed class CreditDocumentRow : ReactiveObject
{
    public CreditFileDocumentDto Dto { get; }
    public string Name { get; }
    public bool IsProvided { get; }
    public string ProvidedText { get; }
    public bool HasAttachment { get; }
    public bool IsNotApplicable { get; }
    public string NotApplicableReason { get; }
    public bool IsPending { get; }
    public bool IsOverdue { get; }
    [Reactive] public bool IsWaiving { get; set; }
    [Reactive] public string ReasonInput { get; set; } = string.Empty;
}
