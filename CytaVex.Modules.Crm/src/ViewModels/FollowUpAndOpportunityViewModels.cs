/*
 * Wraps a day's interactions for display and pairs enum or integer values with resource keys for
 * pickers. Every label and the day header are looked up through the shared LanguageLocalizer
 * instance on each read, so they follow the current UI language; no translated string is stored.
 * The group constructor copies its entries once and marks only the final one as last of its day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Module.Crm.Models;
using CytaVex.Clients;
using CytaVex.Crm;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>
/// A day-grouped run of interactions. Exposes `Header` directly with a
/// localized day label.
/// </summary>
public sealed class InteractionDayGroup
{
    private readonly DateTime _day;

    /// <summary>
    /// The entries are enumerated once into a list. The loop sets IsLastOfDay true for the final
    /// entry and false for all others, and an empty sequence sets nothing.
    /// </summary>
    public InteractionDayGroup(DateTime day, IEnumerable<PartyInteractionModel> entries)
    {
        _day = day;
        Entries = entries.ToList();
        for (var i = 0; i < Entries.Count; i++)
            Entries[i].IsLastOfDay = i == Entries.Count - 1;
    }

    public IReadOnlyList<PartyInteractionModel> Entries { get; }
    /// <summary>
    /// Computed on every read against the current local date. Equality compares whole DateTime
    /// values, so a _day carrying a time of day never matches Today or Yesterday and falls through
    /// to the full weekday, day, month and year format.
    /// </summary>
    public string Header
    {
        get
        {
            var localizer = LanguageLocalizer.Instance;
            var today = DateTime.Now.Date;
            if (_day == today)
                return localizer["Today"];
            if (_day == today.AddDays(-1))
                return localizer["Yesterday"];
            return _day.ToString("dddd dd MMMM yyyy", localizer.Culture);
        }
    }
    public string CountText => Entries.Count.ToString();
}

public sealed class ViewingFeedbackOption
{
    public ViewingFeedbackOption(CytaVex.Crm.ViewingFeedback value, string resourceKey)
    {
        Value = value;
        _resourceKey = resourceKey;
    }

    public CytaVex.Crm.ViewingFeedback Value { get; }
    private readonly string _resourceKey;
    /// <summary>
    /// Resolved on each read, so reading it again after a language switch yields the new string.
    /// </summary>
    public string Label => LanguageLocalizer.Instance[_resourceKey];
}

/// <summary>
/// Pairs a `LossReason` with its display label so a `ComboBox` of these
/// (`Value` as `SelectedValuePath`, `Label` as `DisplayMemberPath`)
/// shows the right string per selected UI language instead of the raw
/// enum name.
/// </summary>
public sealed class LossReasonOption
{
    private readonly string _resourceKey;

    public LossReasonOption(CytaVex.Clients.LossReason value, string resourceKey)
    {
        Value = value;
        _resourceKey = resourceKey;
    }

    public CytaVex.Clients.LossReason Value { get; }
    public string Label => LanguageLocalizer.Instance[_resourceKey];
}

public sealed class RecurrenceOption
{
    public RecurrenceOption(CytaVex.Crm.FollowUpRecurrence value, string resourceKey)
    {
        Value = value;
        _resourceKey = resourceKey;
    }

    public CytaVex.Crm.FollowUpRecurrence Value { get; }
    private readonly string _resourceKey;
    public string Label => LanguageLocalizer.Instance[_resourceKey];
}

public sealed class StageOption
{
    /// <summary>
    /// Value is a plain int rather than an enum.
    /// </summary>
    public StageOption(int value, string resourceKey)
    {
        Value = value;
        _resourceKey = resourceKey;
    }

    public int Value { get; }
    private readonly string _resourceKey;
    public string Label => LanguageLocalizer.Instance[_resourceKey];
}
