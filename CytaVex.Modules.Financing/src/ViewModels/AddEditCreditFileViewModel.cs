/*
 * Runs a credit file editor that creates a new file, edits an existing one, or creates a new file
 * from a refused one. The constructor fills the text fields from the edited or refused file and
 * sets up reactive subscriptions: changing the client reloads that client's apartments, and
 * changes to any input that CanSave reads raise CanSave again. OnLoadAsync loads banks and, for
 * new files, the sorted clients, then preselects from the refused file. SaveAsync sends one
 * payload and closes the sliding content on success; failures appear as a localized Error.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Financing;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;

namespace CytaVex.Modules.Financing.ViewModels;

/// <summary>
/// Editor payload: of EDITING an existing file or of REBUILDING a refused
/// file — a FRESH file for the same client/apartment/bank, linked to its
/// predecessor (<paramref name="Redeposit"/>, the file whose refusal is being
/// acted upon) through <c>PreviousFileId</c>.
/// </summary>
public sealed record CreditFileEditorContext(
    CreditFileDto? Edit,
    CreditFileDto? Redeposit = null);

public class AddEditCreditFileViewModel : LazyLoadedViewModelBase
{
    private readonly ICreditFileService _files;
    private readonly IClientAppService _clients;
    private readonly IApartmentAppService _apartments;
    private readonly CreditFileEditorContext _context;

    public AddEditCreditFileViewModel(
        ICreditFileService files,
        IClientAppService clients,
        IApartmentAppService apartments,
        CreditFileEditorContext context)
    {
        _files = files;
        _clients = clients;
        _apartments = apartments;
        _context = context;

        // Edit wins over Redeposit when both are set. Client, apartment and bank are not seeded
        // here, because their lists do not exist until OnLoadAsync runs.
        var seed = context.Edit ?? context.Redeposit;
        if (seed is not null)
        {
            Agency = seed.Agency ?? string.Empty;
            AdvisorName = seed.AdvisorName ?? string.Empty;
            AdvisorPhone = seed.AdvisorPhone ?? string.Empty;
            // "0.##" keeps at most two decimals, with no grouping, in the current culture. For
            // example, 150000.5 becomes "150000,5" under a comma culture, which Amount reads back
            // by swapping the comma for a dot.
            RequestedText = seed.RequestedAmount.ToString("0.##");
            ContributionText = seed.PersonalContribution.ToString("0.##");
            Notes = seed.Notes ?? string.Empty;
        }

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditCreditFileViewModel>());
        // WhenAnyValue emits the current value at once, so this runs first with null. The returned
        // task is not awaited, so several loads can overlap.
        this.WhenAnyValue(x => x.SelectedClient).Subscribe(client => LoadApartmentsAsync(client));
        // CanSave is a plain computed property, so it must be raised by hand whenever one of its
        // inputs changes.
        this.WhenAnyValue(x => x.SelectedClient, x => x.SelectedApartment, x => x.SelectedBank, x => x.RequestedText)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));
        BeginLoading();
    }

    public string EditorTitle => LanguageLocalizer.Instance[_context.Edit is not null ? "CreditFileEdit"
        : _context.Redeposit is not null ? "CreditFileRedeposit" : "CreditFileNew"];
    /// <summary>
    /// True for both new and redeposit files, since both save without an Id.
    /// </summary>
    public bool IsNew => _context.Edit is null;

    [Reactive] public List<GetClientDto> Clients { get; set; } = [];
    [Reactive] public GetClientDto? SelectedClient { get; set; }
    [Reactive] public List<GetApartmentDto> Apartments { get; set; } = [];
    [Reactive] public GetApartmentDto? SelectedApartment { get; set; }
    [Reactive] public List<BankDto> Banks { get; set; } = [];
    [Reactive] public BankDto? SelectedBank { get; set; }
    [Reactive] public string Agency { get; set; } = string.Empty;
    [Reactive] public string AdvisorName { get; set; } = string.Empty;
    [Reactive] public string AdvisorPhone { get; set; } = string.Empty;
    [Reactive] public string RequestedText { get; set; } = string.Empty;
    [Reactive] public string ContributionText { get; set; } = string.Empty;
    [Reactive] public string Notes { get; set; } = string.Empty;
    [Reactive] public string Error { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrEmpty(Error);

    /// <summary>
    /// Edits take client, apartment and bank from the edited file, so only new files require the
    /// three selections.
    /// </summary>
    public bool CanSave => Amount(RequestedText) is not null
        && (!IsNew || (SelectedClient is not null && SelectedApartment is not null && SelectedBank is not null));

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    protected override async Task OnLoadAsync()
    {
        Banks = await _files.GetBanksAsync(false);
        if (IsNew)
        {
            var clients = await _clients.GetAllClientsWithNoIncludeAsync();
            Clients = [.. clients.OrderBy(client => client.FullName)];
            var seed = _context.Redeposit;
            if (seed is not null)
            {
                // An Id with no match leaves the selection null, so CanSave stays false. Setting
                // SelectedClient starts LoadApartmentsAsync, which then preselects the apartment.
                SelectedClient = Clients.FirstOrDefault(client => client.Id == seed.ClientId);
                SelectedBank = Banks.FirstOrDefault(bank => bank.Id == seed.BankId);
            }
        }
        this.RaisePropertyChanged(nameof(CanSave));
        Loaded(true);
    }

    private async Task LoadApartmentsAsync(GetClientDto? client)
    {
        // Clearing first means an apartment from the previous client can never be saved with the
        // new one.
        Apartments = [];
        SelectedApartment = null;
        if (client is null)
        {
            return;
        }
        try
        {
            var apartments = await _apartments.GetClientApartmentsAsync(client.Id);
            // A load for a client that is no longer selected is ignored.
            if (!ReferenceEquals(client, SelectedClient)) return;
            Apartments = apartments;
            var seed = _context.Redeposit;
            // Without a refused file, a lone apartment is auto-selected: one apartment selects it,
            // while zero or two select nothing.
            SelectedApartment = seed is not null
                ? Apartments.FirstOrDefault(apartment => apartment.Id == seed.ApartmentId)
                : Apartments.Count == 1 ? Apartments[0] : null;
        }
        catch (Exception ex)
        {
            // Errors from a superseded load are dropped for the same reason.
            if (!ReferenceEquals(client, SelectedClient)) return;
            // The exception message serves as the localization key.
            Error = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }

    private async Task SaveAsync()
    {
        // The command has no canExecute, so this check blocks saving incomplete input.
        if (!CanSave) return;
        Error = string.Empty;
        try
        {
            // New and redeposit files send Guid.Empty and a null RowVersion. The null-forgiving
            // selections are reached only when Edit is null, which CanSave has already checked.
            await _files.SaveFileAsync(new SaveCreditFileDto
            {
                Id = _context.Edit?.Id ?? Guid.Empty,
                RowVersion = _context.Edit?.RowVersion,
                ApartmentId = _context.Edit?.ApartmentId ?? SelectedApartment!.Id,
                ClientId = _context.Edit?.ClientId ?? SelectedClient!.Id,
                BankId = _context.Edit?.BankId ?? SelectedBank!.Id,
                Agency = Agency,
                AdvisorName = AdvisorName,
                AdvisorPhone = AdvisorPhone,
                RequestedAmount = Amount(RequestedText) ?? 0,
                PersonalContribution = Amount(ContributionText) ?? 0,
                Notes = Notes,
                PreviousFileId = _context.Redeposit?.Id
            });
            // Closing happens only after a successful save; on failure the editor stays open with
            // the error.
            SlidingContentService.Instance.CloseSlidingContent<AddEditCreditFileViewModel>(this);
        }
        catch (Exception ex)
        {
            Error = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }

    /// <summary>
    /// Spaces are stripped and a comma becomes the decimal point, then the text is parsed
    /// invariantly and only positive values are kept. So "1 250,50" gives 1250.50, while "0", ""
    /// and "1,250.50" (which becomes "1.250.50") all give null.
    /// </summary>
    private static decimal? Amount(string text)
        => decimal.TryParse(text.Replace(" ", string.Empty).Trim().Replace(",", "."),
               NumberStyles.Number, CultureInfo.InvariantCulture, out var value) && value > 0
            ? value
            : null;
}
