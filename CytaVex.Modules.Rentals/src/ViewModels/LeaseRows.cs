using System;
using System.Collections.ObjectModel;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Formatting;
using CytaVex.Rentals;
using ReactiveUI;

namespace CytaVex.Modules.Rentals.ViewModels;

/// <summary>One row of a lease's rent schedule (expandable card).</summary>
public sealed class LeaseRentRow : ReactiveObject
{
    public LeaseRentRow(LeaseRentDto dto) { Dto = dto; }
    public LeaseRentDto Dto { get; }

    /// <summary>
    /// A schedule row can cover several months. At one month or fewer it shows the full month name.
    /// Otherwise it shows a range whose end is Period plus MonthsCovered − 1, so a March period
    /// covering 3 months reads "Mar → May".
    /// </summary>
    public string PeriodText => Dto.MonthsCovered <= 1
        ? Dto.Period.ToString("MMMM yyyy", LanguageLocalizer.Instance.Culture)
        : $"{Dto.Period.ToString("MMM yyyy", LanguageLocalizer.Instance.Culture)} → {Dto.Period.AddMonths(Dto.MonthsCovered - 1).ToString("MMM yyyy", LanguageLocalizer.Instance.Culture)}";
    public string DueDateText => Dto.DueDate.ToString("dd/MM/yyyy", LanguageLocalizer.Instance.Culture);
    public string AmountText => Money.Format(Dto.Amount);
    public string RemainingText => Money.Format(Dto.Remaining);
    public bool IsSettled => Dto.Status == RentStatus.Payee;
    public bool IsOverdue => Dto.IsOverdue;
    public bool IsProrated => Dto.IsProrated;

    /// <summary>Localised label + chip colour keys.</summary>
    public string StatusLabel
        => LanguageLocalizer.Instance["RentStatus_" + Dto.Status];
    /// <summary>
    /// Only part-paid and paid statuses have fixed colours. Any other status turns red when overdue
    /// and grey otherwise, so an overdue part-paid row stays gold.
    /// </summary>
    public string StatusBrushKey => Dto.Status switch
    {
        RentStatus.Partiellement => "GoldBrush",
        RentStatus.Payee         => "GreenBrush",
        _ => Dto.IsOverdue ? "RedBrush" : "GrayBrush",
    };
    /// <summary>
    /// Background and foreground keys come from the same brush key, so each chip's colours stay
    /// paired.
    /// </summary>
    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);
    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

    public string PaidAtText => Dto.PaidAt is { } d
        ? string.Format(LanguageLocalizer.Instance["RentPaidOnFormat"],
            FrenchTypography.ShortDate(d))
        : string.Empty;
}

/// <summary>One lease card (closed or expanded).</summary>
public sealed class LeaseRow : ReactiveObject
{
    private bool _isExpanded;
    private ObservableCollection<LeaseRentRow> _rents;

    public LeaseRow(LeaseDto dto)
    {
        Dto = dto;
        // The schedule starts empty, so HasRents is false until rows are loaded.
        Rents = new ObservableCollection<LeaseRentRow>();
    }

    public LeaseDto Dto { get; }

    public Guid Id => Dto.Id;
    public string Number => Dto.Number;
    public string TenantName => Dto.TenantName;
    public string PropertyLabel => Dto.PropertyLabel;
    /// <summary>The property is a listing record: its label is a link (otherwise plain grey text).</summary>
    public bool HasListing => Dto.ListingId.HasValue;
    public string PeriodText => $"{Dto.StartDate:dd/MM/yyyy} → {Dto.EndDate:dd/MM/yyyy}";
    /// <summary>
    /// The displayed rent is the monthly total, rent plus charges.
    /// </summary>
    public string RentText => Money.Format(Dto.MonthlyRent + Dto.MonthlyCharges);
    public bool IsDraft => Dto.Status == LeaseStatus.Brouillon;
    public bool IsActive => Dto.Status == LeaseStatus.EnCours;

    /// <summary>A departure notice can still be recorded (active lease,
    /// none on record yet).</summary>
    public bool CanNotice => IsActive && Dto.NoticeEffectiveAt is null;

    /// <summary>The dated-notice line (empty when no notice is on
    /// record), shown in the expanded card.</summary>
    public string NoticeText
    {
        get
        {
            var d = Dto;
            // Both notice dates are required. If either is missing, the line is left empty rather
            // than half-filled.
            if (d is null || d.NoticeReceivedAt is not { } received
                || d.NoticeEffectiveAt is not { } effective)
                return string.Empty;
            return string.Format(
                LanguageLocalizer.Instance["LeaseNoticeFormat"],
                received.ToString("dd/MM/yyyy"),
                effective.ToString("dd/MM/yyyy"));
        }
    }

    /// <summary>
    /// Drafts and terminated leases cannot be renewed.
    /// </summary>
    public bool CanRenew => Dto.Status is LeaseStatus.EnCours or LeaseStatus.Expire;
    public bool HasOverdue => Dto.OverdueTotal > 0m;
    public string OverdueText => string.Format(
        LanguageLocalizer.Instance["LeaseOverdueFormat"], Money.Format(Dto.OverdueTotal));

    /// <summary>Localised label + chip colour keys.</summary>
    public string StatusLabel
        => LanguageLocalizer.Instance["LeaseStatus_" + Dto.Status];
    /// <summary>
    /// Expired and any status not listed share the gold chip.
    /// </summary>
    public string StatusBrushKey => Dto.Status switch
    {
        LeaseStatus.Brouillon => "GrayBrush",
        LeaseStatus.EnCours   => "GreenBrush",
        LeaseStatus.Resilie   => "RedBrush",
        _                     => "GoldBrush",
    };
    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);
    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

    /// <summary>This lease's annual rent revision (IRL) is set up.</summary>
    public bool HasIndexation
        => Dto.AnnualIndexationPercent is > 0m;

    /// <summary>The lease was terminated.</summary>
    public bool IsTerminated => Dto.Status == LeaseStatus.Resilie;

    /// <summary>An end-of-lease deposit decision is still open (and there
    /// was a deposit to speak of).</summary>
    public bool CanSettleDeposit =>
        Dto.Status is LeaseStatus.Resilie or LeaseStatus.Expire
        && Dto.DepositOutcome == DepositOutcome.EnAttente
        && Dto.DepositAmount > 0m;

    /// <summary>The decision on record — refunded (with its date) or
    /// withheld (with its note), built from localised templates.</summary>
    public string DepositText
    {
        get
        {
            string tpl;
            switch (Dto.DepositOutcome)
            {
                // A refund counts only with its settlement date. Without one, it falls through to
                // the empty default.
                case DepositOutcome.Rendue when Dto.DepositSettledAt is { } d:
                    tpl = LanguageLocalizer.Instance["LeaseDepositRefundedFormat"];
                    return string.Format(tpl,
                        FrenchTypography.ShortDate(d));
                case DepositOutcome.Retenue:
                    tpl = LanguageLocalizer.Instance["LeaseDepositWithheldFormat"];
                    return string.Format(tpl, Dto.DepositNote);
                // The pending text appears only while CanSettleDeposit holds. A pending outcome on
                // an active lease, or with no deposit amount, shows nothing.
                case DepositOutcome.EnAttente when CanSettleDeposit:
                    return LanguageLocalizer.Instance["LeaseDepositPending"];
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// Follows the DepositText rules exactly, so a refund with no date also hides the deposit line.
    /// </summary>
    public bool HasDepositText => !string.IsNullOrEmpty(DepositText);

    /// <summary>Chevron state.</summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
    }

    /// <summary>The lease's rent schedule.</summary>
    public ObservableCollection<LeaseRentRow> Rents
    {
        get => _rents;
        set => this.RaiseAndSetIfChanged(ref _rents, value);
    }

    public bool HasRents => Rents.Count > 0;
}
