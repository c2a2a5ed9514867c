/*
 * Drives a lettering screen for third-party accounts: it loads the account list, then fetches
 * every line of the chosen account in one call and splits them into open rows the user ticks and
 * posed letters grouped by code. Ticking a row runs Recount, which totals ticked debits and
 * credits and re-raises the derived properties behind CanLetter and SelectionText. Posing sends
 * the ticked line ids to the service, undoing sends the account id and letter code, and both set
 * Changed and reload. Choosing another account reloads through a SelectedAccount subscription, and
 * a load that finishes after the account changed is dropped. Failures are shown through Fail as
 * ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>One letterable line with its selection state.</summary>
public sealed class LetterableRow : ReactiveObject
{
    public LetterableRow(LetterableLineDto dto) => Dto = dto;

    public LetterableLineDto Dto { get; }

    [Reactive] public bool IsSelected { get; set; }

    /// <summary>
    /// The "/" in a custom date format is the current culture's date separator, not always a slash.
    /// </summary>
    public string DateText => Dto.Date.ToString("dd/MM/yyyy");
    /// <summary>
    /// Falls back to the reference when the description is null, empty or whitespace.
    /// </summary>
    public string Label => string.IsNullOrWhiteSpace(Dto.Description) ? Dto.Reference : Dto.Description;
    public string Reference => Dto.Reference;
    /// <summary>
    /// A zero amount renders as an empty string, so each line shows only its populated side.
    /// </summary>
    public string DebitText => Dto.Debit != 0 ? Money.Format(Dto.Debit) : string.Empty;
    public string CreditText => Dto.Credit != 0 ? Money.Format(Dto.Credit) : string.Empty;
}

/// <summary>One posed letter.</summary>
public sealed class LetterRow
{
    public LetterRow(string code, IReadOnlyList<LetterableLineDto> lines)
    {
        Code = code;
        Count = lines.Count;
        // Only debits are summed; for a balanced letter this equals the credit total, e.g. debit
        // 100 against credits 60 and 40 shows 100.
        AmountText = Money.Format(lines.Sum(l => l.Debit));
        // Max over nullable dates ignores nulls; if no line has LetteredAt the result is null and
        // DateText is empty.
        DateText = lines.Max(l => l.LetteredAt)?.ToString("dd/MM/yyyy") ?? string.Empty;
        // Lines are ordered by date and joined as "dd/MM label", using the same
        // description-or-reference fallback as LetterableRow.
        LinesText = string.Join(" · ", lines.OrderBy(l => l.Date).Select(
            l => $"{l.Date:dd/MM} {(string.IsNullOrWhiteSpace(l.Description) ? l.Reference : l.Description)}"));
    }

    /// <summary>The letter code as posed.</summary>
    public string Code { get; }
    public int Count { get; }
    public string AmountText { get; }
    public string DateText { get; }
    /// <summary>The lines this letter closed.</summary>
    public string LinesText { get; }
}

/// <summary>
///     The lettering screen.
///
///     The things you actually do:
///     1. pose a letter — tick the lines that match up and press Letter; refused until
///        the picked lines net to zero, because that is what a letter means
///     2. undo — take a letter off again; every line of it reopens together, a pair is
///        never broken in two
/// </summary>
public class LetteringViewModel : LazyLoadedViewModelBase
{
    private readonly ILetteringService _lettering;

    public LetteringViewModel(ILetteringService lettering, ThirdPartyAccountDto? initialAccount = null)
    {
        _lettering = lettering;
        // This may be a different instance from the loaded list; OnLoadAsync swaps it for the
        // matching one.
        SelectedAccount = initialAccount;

        // The letter command has no can-execute condition, so LetterAsync repeats the CanLetter
        // check itself.
        LetterCommand = ReactiveCommand.CreateFromTask(LetterAsync);
        UnletterCommand = ReactiveCommand.CreateFromTask<LetterRow>(UnletterAsync);
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<LetteringViewModel?>(null));

        // Skip(1) drops the value emitted on subscription, so construction does not start a load;
        // OnLoadAsync performs the first one.
        this.WhenAnyValue(x => x.SelectedAccount)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => LoadLinesAsync());

        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        try
        {
            Accounts = await _lettering.GetThirdPartyAccountsAsync();

            var chosen = SelectedAccount;
            if (chosen is not null)
            {
                // Uses the list's instance with the same Id so the selection is an item of
                // Accounts; keeps the passed object if none matches.
                SelectedAccount = Accounts.FirstOrDefault(a => a.Id == chosen.Id) ?? chosen;
            }

            await LoadLinesAsync();
        }
        catch (Exception exception)
        {
            Fail(exception);
        }
    }

    [Reactive] public List<ThirdPartyAccountDto> Accounts { get; set; } = new();
    [Reactive] public ThirdPartyAccountDto? SelectedAccount { get; set; }
    /// <summary>
    /// Computed, so it is re-raised by hand in LoadLinesAsync rather than by the Reactive weaving.
    /// </summary>
    public bool HasAccount => SelectedAccount is not null;

    [Reactive] public ObservableCollection<LetterableRow> OpenLines { get; set; } = new();
    public bool HasOpenLines => OpenLines.Count > 0;

    [Reactive] public ObservableCollection<LetterRow> Letters { get; set; } = new();
    public bool HasLetters => Letters.Count > 0;

    /// <summary>What is ticked must net to zero — the screen says so before the server does.</summary>
    [Reactive] public decimal SelectedDebit { get; set; }

    [Reactive] public decimal SelectedCredit { get; set; }
    public int SelectedCount => OpenLines.Count(l => l.IsSelected);

    /// <summary>
    /// Needs two or more ticked lines with equal, positive totals: debit 100 against credits 60 and
    /// 40 passes, while two zero-amount lines or 100 against 60 are refused.
    /// </summary>
    public bool CanLetter => SelectedCount >= 2 && SelectedDebit == SelectedCredit && SelectedDebit > 0;

    /// <summary>
    /// Empty when nothing is ticked; otherwise both totals, then either balanced or the absolute
    /// gap, e.g. debit 100 and credit 60 reports 40.
    /// </summary>
    public string SelectionText => SelectedCount == 0
        ? string.Empty
        : string.Format(LanguageLocalizer.Instance["LetteringSelectedFormat"],
                        Money.Format(SelectedDebit), Money.Format(SelectedCredit)) +
          " — " +
          (SelectedDebit == SelectedCredit
              ? LanguageLocalizer.Instance["LetteringBalanced"]
              : string.Format(LanguageLocalizer.Instance["LetteringUnbalancedFormat"],
                              Money.Format(Math.Abs(SelectedDebit - SelectedCredit))));

    [Reactive] public string Message { get; set; } = string.Empty;
    public bool HasMessage => !string.IsNullOrWhiteSpace(Message);

    [Reactive] public string ErrorMessage { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    /// <summary>
    /// Set after any successful letter or undo and never cleared by this class.
    /// </summary>
    public bool Changed { get; private set; }

    public ReactiveCommand<Unit, Unit> LetterCommand { get; }
    public ReactiveCommand<LetterRow, Unit> UnletterCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private async Task LoadLinesAsync()
    {
        this.RaisePropertyChanged(nameof(HasAccount));
        ErrorMessage = string.Empty;
        this.RaisePropertyChanged(nameof(HasError));

        if (SelectedAccount is null)
        {
            // With no account both lists are replaced by empty ones and the totals reset to zero.
            OpenLines = new ObservableCollection<LetterableRow>();
            Letters = new ObservableCollection<LetterRow>();
            Recount();
            return;
        }

        try
        {
            // Both at once: the not-yet-lettered lines to tick, and the letters already posed,
            // because undo needs a whole letter.
            var account = SelectedAccount;
            var everything = await _lettering.GetLinesAsync(account.Id, true);

            // A newer account was picked while this one loaded; its own load fills the lists.
            if (!ReferenceEquals(account, SelectedAccount))
            {
                return;
            }

            var open = everything.Where(l => !l.IsLettered)
                                 .Select(l => new LetterableRow(l))
                                 .ToList();

            foreach (var row in open)
            {
                // Skip(1) ignores each row's initial false, so Recount is not run once per row;
                // the single call after the lists are built covers them.
                row.WhenAnyValue(r => r.IsSelected).Skip(1).Subscribe(_ => Recount());
            }

            OpenLines = new ObservableCollection<LetterableRow>(open);

            // Shorter codes first, then ordinal, so 9 sorts before 10.
            Letters = new ObservableCollection<LetterRow>(
                everything.Where(l => l.IsLettered)
                          .GroupBy(l => l.LetterCode!)
                          .OrderBy(g => g.Key.Length)
                          .ThenBy(g => g.Key, StringComparer.Ordinal)
                          .Select(g => new LetterRow(g.Key, g.ToList())));

            Recount();
        }
        catch (Exception exception)
        {
            Fail(exception);
        }
    }

    private void Recount()
    {
        // Both totals read only ticked rows; unticked lines contribute nothing.
        SelectedDebit = OpenLines.Where(l => l.IsSelected).Sum(l => l.Dto.Debit);
        SelectedCredit = OpenLines.Where(l => l.IsSelected).Sum(l => l.Dto.Credit);

        // These properties are computed from OpenLines and Letters, so they are raised explicitly
        // after every change.
        foreach (var property in new[]
                 {
                     nameof(HasOpenLines), nameof(HasLetters), nameof(SelectedCount),
                     nameof(CanLetter), nameof(SelectionText)
                 })
        {
            this.RaisePropertyChanged(property);
        }
    }

    private async Task LetterAsync()
    {
        if (!CanLetter)
        {
            return;
        }

        ErrorMessage = string.Empty;
        this.RaisePropertyChanged(nameof(HasError));

        try
        {
            // Collects the ticked line ids before the call, and their count feeds the confirmation
            // message.
            var ids = OpenLines.Where(l => l.IsSelected).Select(l => l.Dto.LineId).ToList();

            var code = await _lettering.LetterAsync(ids);

            Changed = true;
            Message = string.Format(LanguageLocalizer.Instance["LetteringPosedFormat"], code, ids.Count);
            this.RaisePropertyChanged(nameof(HasMessage));

            // Reloading builds fresh rows, so the lettered lines move into Letters and every tick
            // is cleared.
            await LoadLinesAsync();
        }
        catch (Exception exception)
        {
            Fail(exception);
        }
    }

    private async Task UnletterAsync(LetterRow? row)
    {
        // Undo needs both the letter code and the account id, so a missing row or account does
        // nothing.
        if (row is null || SelectedAccount is null)
        {
            return;
        }

        ErrorMessage = string.Empty;
        this.RaisePropertyChanged(nameof(HasError));

        try
        {
            await _lettering.UnletterAsync(SelectedAccount.Id, row.Code);

            Changed = true;
            // Clears any earlier posing message, since it no longer describes the lists.
            Message = string.Empty;
            this.RaisePropertyChanged(nameof(HasMessage));

            await LoadLinesAsync();
        }
        catch (Exception exception)
        {
            Fail(exception);
        }
    }

    private void Fail(Exception exception)
    {
        // The exception message is used as the localization key.
        ErrorMessage = LanguageLocalizer.Instance[exception.Message];
        this.RaisePropertyChanged(nameof(HasError));
    }
}
