/*
 * Wraps one tenant's arrears for display: formatted amounts per aging bucket and in total,
 * reminder and attention flags, and an expandable detail list. The rent detail rows are built once
 * from the record's rents at construction. IsExpanded is the only mutable state and is flipped by
 * the list's toggle command.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Rentals;
using ReactiveUI;

namespace CytaVex.Modules.Rentals.ViewModels;

/// <summary>Un locataire et ses loyers en retard, avec le détail déployable.</summary>
public sealed class TenantArrearsRow : ReactiveObject
{
    private bool isExpanded;


    public TenantArrearsRow(TenantArrearsDto dto)
    {
        Dto = dto;
        // Rents is copied once here into a new collection, while RentCount reads the record's list
        // directly.
        Rents = new(dto.Rents.Select(rent => new ArrearRentRow(rent)));
    }


    public TenantArrearsDto Dto { get; }

    public string TenantName => Dto.TenantName;

    public string TotalText => Money.Format(Dto.Total);

    public string CurrentText => Money.Format(Dto.Current);

    public string Days60Text => Money.Format(Dto.Days60);

    public string Days90Text => Money.Format(Dto.Days90);

    public string OlderText => Money.Format(Dto.Older);

    public bool HasOpenReminder => Dto.HasOpenReminder;

    public bool NeedsManagerAttention => Dto.NeedsManagerAttention;

    public int RentCount => Dto.Rents.Count;

    /// <summary>
    /// The localized format receives the count as its first argument.
    /// </summary>
    public string RentCountText =>
        string.Format(LanguageLocalizer.Instance["UnpaidRentCountFormat"], RentCount);

    public ObservableCollection<ArrearRentRow> Rents { get; }

    public bool IsExpanded { get => isExpanded; set => this.RaiseAndSetIfChanged(ref isExpanded, value); }
}
