/*
 * Backs a client's detail page: the constructor builds the client model, the property set, the tab
 * strip, the AI menu and the header commands, then calls BeginLoading. OnLoadAsync creates each
 * tab view model with this page as its constructor argument, adds the Activity, Matching and Deals
 * tabs only when an IPartyActivityHost service is registered, and then fetches the profile
 * picture. Edit and upload open sliding editors and act only when the editor returns a non-null
 * result. Delete runs through a confirmation interaction. The header, tabs and commands all read
 * the shared Client model, whose Dto supplies Id.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CytaVex.Apps.Module.Clients.Models;
using CytaVex.Apps.Module.Clients.ViewModels.Overview;
using CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs;
using CytaVex.Apps.MVVM.Controls.Ai;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Company;
using CytaVex.Company.Services;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Files;
using CytaVex.Helpers;
using CytaVex.Modularity;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Premises;
using CytaVex.Users;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Clients.ViewModels;

/// <summary>
/// The client's 360° record: header actions and the tabs of <see cref="ClientTab"/>. Its own tabs
/// are built here; Activity, Matching and Deals come from the CRM module when it is loaded.
/// </summary>
public class ClientOverviewViewModel : LazyLoadedViewModelBase, IEntityPage
{
    /// <summary>
    /// Reloads the record after an edit and performs the delete check and the delete.
    /// </summary>
    private readonly IClientAppService _clientAppService;
    /// <summary>
    /// Fetches the stored profile picture file by its id.
    /// </summary>
    private readonly IFilesService _filesService;

    public ClientOverviewViewModel(IClientAppService clientAppService,
                                   IFilesService filesService,
                                   IApartmentAppService apartments,
                                   IPremiseAppService premises,
                                   IParkingAppService parkings,
                                   GetClientDto clientDto,
                                   ClientModel? clientModel = null)
    {
        _clientAppService = clientAppService;
        _filesService = filesService;
        // The caller's row is reused so an already loaded picture shows at once.
        Client = clientModel ?? ClientModel.ToClientModel(clientDto);
        // A reused model that already carries a Dto keeps its own. Id dereferences Client.Dto
        // without a check, so it has to be non-null from here on.
        Client.Dto ??= clientDto;
        // Scoped to this client's id, so the apartment, premise and parking services are queried
        // for this client only.
        Properties = new ClientPropertySet(apartments, premises, parkings, clientDto.Id);

        // Each option's key is the ClientTab member name. ShowTab depends on this because it sets
        // SelectedKey to tab.ToString(). Overview is the tab active at start.
        TabStrip = new TabLayoutSet("ClientSheet",
            new TabOption(nameof(ClientTab.Overview), "Overview", isActive: true),
            new TabOption(nameof(ClientTab.Activity), "Activity"),
            new TabOption(nameof(ClientTab.Matching), "Matching"),
            new TabOption(nameof(ClientTab.Deals), "Deals"),
            new TabOption(nameof(ClientTab.Properties), "ClientPropertiesTab"),
            new TabOption(nameof(ClientTab.Transactions), "Transactions"),
            new TabOption(nameof(ClientTab.Schedule), "ClientScheduleTab"),
            new TabOption(nameof(ClientTab.Invoices), "Invoices"),
            new TabOption(nameof(ClientTab.Credit), "CreditFiles"),
            new TabOption(nameof(ClientTab.Documents), "Documents"));

        // The full name is captured once here, so the menu keeps the name from construction even
        // after EditClientAsync replaces Client.
        AiMenu = AiActionsMenu.For(ClientUiProvider.Client, clientDto.Id, Client.FullName ?? string.Empty);

        EditClientCommand = ReactiveCommand.CreateFromTask(EditClientAsync);
        // DeleteClientAsync is passed to the confirmation view model as a callback instead of
        // being awaited here.
        DeleteClientCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            await ShowDialogDelete.Handle(new ConfirmationViewModel(
                DeleteClientAsync, LanguageLocalizer.Instance["AreYouSureYouWantToDelete"], ConfirmationNature.Delete));
        });
        SendMessageCommand = ReactiveCommand.CreateFromTask(SendMessageAsync);
        OpenWhatsAppCommand = ReactiveCommand.Create(() =>
        {
            // Without a phone number the command does nothing. The WhatsApp link is built with
            // empty message text.
            if (!string.IsNullOrWhiteSpace(Client.Phone))
                UrlUtils.OpenUrl(ReminderMessage.WhatsAppLink(Client.Phone, string.Empty));
        });
        CallClientCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            // The composer is optional. If it is not registered, the call command completes
            // without any effect.
            if (ApplicationServiceProvider.Provider.GetService(typeof(IInteractionComposer)) is IInteractionComposer composer)
                await composer.ComposeAsync(EntityRef);
        });
        // A new statement service is created for each invocation and opened for this client's Id.
        StatementCommand = ReactiveCommand.CreateFromTask(() =>
            ApplicationServiceProvider.CreatePerCallService<IClientStatementService>().OpenAsync(Id));
        UploadDocumentCommand = ReactiveCommand.CreateFromTask(UploadDocumentAsync);
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent(this));

        BeginLoading();
    }

    /// <summary>
    /// Throws if Client.Dto is null. The constructor guarantees it is set at the start.
    /// </summary>
    public Guid Id => Client.Dto!.Id;
    [Reactive] public ClientModel Client { get; set; }
    public ClientPropertySet Properties { get; }
    public TabLayoutSet TabStrip { get; }
    public AiActionsMenu AiMenu { get; }

    /// <summary>
    /// Built fresh on every read, so it always reflects the current Id.
    /// </summary>
    public EntityRef EntityRef => new(ClientUiProvider.Client, Id);
    public string EntityDisplayName => Client.FullName ?? string.Empty;

    #region Tab view models

    [Reactive] public ClientOverViewTabViewModel? OverviewTabVm { get; set; }
    /// <summary>
    /// Typed as object because the CRM host creates it. It stays null, like the Matching and Deals
    /// tabs, when that host is not registered.
    /// </summary>
    [Reactive] public object? ActivityTabVm { get; set; }
    [Reactive] public object? MatchingTabVm { get; set; }
    [Reactive] public object? DealsTabVm { get; set; }
    [Reactive] public ClientPropertiesTabViewModel? PropertiesTabVm { get; set; }
    [Reactive] public ClientTransactionsTabViewModel? TransactionTabVm { get; set; }
    [Reactive] public ClientStatementTabViewModel? StatementTabVm { get; set; }
    [Reactive] public ClientInvoicesTabViewModel? InvoicesTabVm { get; set; }
    [Reactive] public ClientCreditTabViewModel? CreditTabVm { get; set; }
    [Reactive] public ClientDocumentTabViewModel? DocumentTabVm { get; set; }

    #endregion

    /// <summary>
    /// Constant, so document upload is never disabled on this page.
    /// </summary>
    public bool CanUploadDocument => true;

    public Interaction<ConfirmationViewModel, ConfirmationViewModel?> ShowDialogDelete { get; } = new();
    public ReactiveCommand<Unit, Unit> EditClientCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteClientCommand { get; }
    public ReactiveCommand<Unit, Unit> SendMessageCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenWhatsAppCommand { get; }
    public ReactiveCommand<Unit, Unit> CallClientCommand { get; }
    public ReactiveCommand<Unit, Unit> StatementCommand { get; }
    public ReactiveCommand<Unit, Unit> UploadDocumentCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    /// <summary>Brings a tab to the front (links between tabs).</summary>
    internal void ShowTab(ClientTab tab) => TabStrip.SelectedKey = tab.ToString();

    protected override async Task OnLoadAsync()
    {
        // CreateInstance takes the constructor arguments as an array. Here that is just this page,
        // so each tab can reach Client, Id and ShowTab.
        var self = new object[] { this };
        OverviewTabVm = ApplicationServiceProvider.CreateInstance<ClientOverViewTabViewModel>(self);
        PropertiesTabVm = ApplicationServiceProvider.CreateInstance<ClientPropertiesTabViewModel>(self);
        TransactionTabVm = ApplicationServiceProvider.CreateInstance<ClientTransactionsTabViewModel>(self);
        StatementTabVm = ApplicationServiceProvider.CreateInstance<ClientStatementTabViewModel>(self);
        InvoicesTabVm = ApplicationServiceProvider.CreateInstance<ClientInvoicesTabViewModel>(self);
        CreditTabVm = ApplicationServiceProvider.CreateInstance<ClientCreditTabViewModel>(self);
        DocumentTabVm = ApplicationServiceProvider.CreateInstance<ClientDocumentTabViewModel>(self);

        // The CRM tabs exist only when the CRM module is loaded.
        if (ApplicationServiceProvider.Provider.GetService(typeof(IPartyActivityHost)) is IPartyActivityHost crm)
        {
            ActivityTabVm = crm.CreateActivityViewModel(PartyRef.Client(Id));
            MatchingTabVm = crm.CreateMatchingViewModel(Id);
            DealsTabVm = crm.CreateClientDealsViewModel(Id);
        }

        // Runs after all tabs exist, so a slow or failing picture download does not hold up the
        // tabs.
        await LoadProfilePictureAsync();
    }

    private async Task LoadProfilePictureAsync()
    {
        // Skipped when the reused row already has a picture or when the client has no picture id.
        if (Client.IsProfilePictureLoaded || Client.Dto?.ProfilePictureId is not { } pictureId)
            return;
        try
        {
            var file = await _filesService.GetFile(pictureId);
            // The file's byte content is wrapped in a stream to decode the bitmap. The loaded flag
            // is set only after decoding succeeds.
            Client.ProfilePicture = new Bitmap(StreamBytesConvert.ToStream(file.Content));
            Client.IsProfilePictureLoaded = true;
        }
        catch (Exception ex)
        {
            // The error is logged and the page carries on with no picture, leaving
            // IsProfilePictureLoaded false.
            AppLog.Error(ex, "Profile picture of client {ClientId}", Id);
        }
    }

    private async Task EditClientAsync()
    {
        // The editor works on a ClientsLocal mapped from the current Dto, not on the Client model
        // itself.
        var viewModel = ApplicationServiceProvider.CreateInstance<AddClientViewModel>(ObjectMapper.Map<ClientsLocal>(Client.Dto));
        viewModel.PageName = "EditClient";
        // A null result means the editor closed without saving, so nothing is reloaded.
        if (await SlidingContentService.Instance.OpenSlidingContentAsync(viewModel, false, false) is null)
            return;

        // The record is read again, so the header and tabs show the stored values.
        var dto = await _clientAppService.GetClientByIdAsync(Id);
        // The new model is built from the reloaded Dto, so the already decoded picture is carried
        // over instead of being downloaded again. The loaded flag follows whether there was one.
        var picture = Client.ProfilePicture;
        // Assigning the reactive Client property notifies the header and any tab bindings of the
        // replaced model.
        Client = ClientModel.ToClientModel(dto);
        Client.ProfilePicture = picture;
        Client.IsProfilePictureLoaded = picture is not null;
        // Tells open client lists to refresh with the edited values.
        ServiceNotifications.Instance.RaiseClientsListUpdate();
    }

    private async Task DeleteClientAsync()
    {
        // When deletion is refused, the returned message is used as a localization key for the
        // error shown.
        var (canDelete, message) = await _clientAppService.CheckIfClientCanBeDeleted(Id);
        if (!canDelete)
        {
            DisplayError(LanguageLocalizer.Instance[message]);
            return;
        }

        // The client is deleted first, then its project settings are removed, the audit entry is
        // saved, lists are notified, and finally this page closes.
        await _clientAppService.DeleteAsync(Id);
        await ApplicationServiceProvider.CreatePerCallService<IProjectAppService>().RemovedClientAllSettingsAsync(Id);
        ApplicationServiceProvider.CreatePerCallService<IUserAppService>().SaveAuditLogs("Delete Client", "Client.Client.Service");
        ServiceNotifications.Instance.RaiseClientsListUpdate();
        SlidingContentService.Instance.CloseSlidingContent(this);
    }

    private async Task SendMessageAsync()
    {
        // Uses the Dto rather than the model for the individual fields. Only the full name comes
        // from the model.
        var dto = Client.Dto!;
        // Every value falls back to an empty string, so templates never receive null. The date is
        // today's date written as two-digit day, two-digit month and four-digit year, separated by
        // slashes.
        var data = new Dictionary<string, string>
        {
            ["contact.firstName"] = dto.FirstName ?? string.Empty,
            ["contact.lastName"] = dto.LastName ?? string.Empty,
            ["contact.fullName"] = Client.FullName ?? string.Empty,
            ["contact.email"] = dto.Email ?? string.Empty,
            ["contact.phone"] = dto.Phone ?? string.Empty,
            // The names the seeded templates and EmailTemplateRenderer.KnownVariables use.
            ["client.nom"] = dto.LastName ?? string.Empty,
            ["client.prenom"] = dto.FirstName ?? string.Empty,
            ["client.email"] = dto.Email ?? string.Empty,
            ["client.telephone"] = dto.Phone ?? string.Empty,
            ["date"] = DateTime.Today.ToString("dd/MM/yyyy"),
        };
        // The company variables are added only when a current company is selected. Otherwise
        // templates using them get no value.
        if (ApplicationServiceProvider.ResolveService<ICompanyContextService>().CurrentCompanyId is { } companyId)
        {
            var company = await ApplicationServiceProvider.CreatePerCallService<ICompanyService>().GetAsync(companyId);
            var phones = company.ContactData.PhoneNumbers;
            data["societe.nom"] = company.Name ?? string.Empty;
            // Blank parts are dropped before joining. If only the city is set, the result is the
            // city alone with no leading comma.
            data["societe.adresse"] = string.Join(", ", new[] { company.Address, company.City }.Where(part => !string.IsNullOrWhiteSpace(part)));
            // An out-of-range default index yields null from ElementAtOrDefault and falls back to
            // the first number. With no numbers at all the result is empty.
            data["societe.telephone"] = phones.ElementAtOrDefault(company.ContactData.DefaultPhoneNumberIndex) ?? phones.FirstOrDefault() ?? string.Empty;
        }
        // The PartyRef links the outgoing email to this client. The recipient address may be empty
        // when the client has none.
        var context = new SendEmailContext(dto.Email ?? string.Empty, Client.FullName, data, PartyRef.Client(Id));
        await SlidingContentService.Instance.OpenSlidingContentAsync(
            ApplicationServiceProvider.CreateInstance<SendEmailViewModel>(context));
    }

    private async Task UploadDocumentAsync()
    {
        // Documents are attached under the Contact module with this client's Id.
        var viewModel = new AddEditDocumentViewModel(CytaVex.Enums.Module.Contact, Id);
        // The document tab is refreshed only after a non-null result and only if the tab has
        // already been created by OnLoadAsync.
        if (await SlidingContentService.Instance.OpenSlidingContentAsync(viewModel) is not null && DocumentTabVm is not null)
            await DocumentTabVm.InitializeAsync();
    }
}
