/*
 * Keeps a paged list of clients for the client screen: it loads one page from the client service,
 * adds group and tag models, applies the current filter, and then fills in profile pictures in the
 * background. Paging, filter and sort all rebuild ClientList. A shared _isGoingToOverView flag
 * blocks add, edit and delete while a client overview is open. Reloads run after dialogs or
 * sliding pages that change data, and after the clients-list update notification. Each load is
 * wrapped in Loaded(false)/Loaded(true) so the view can show a busy state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using cytaVex.apps.MVVM.Controls.ViewModels;
using cytaVex.apps.MVVM.Controls.Views;
using cytaVex.apps.MVVM.Mapper;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.Services.Infrastructure;
using cytaVex.apps.MVVM.Services.Printing;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.MVVM.ViewModels.Interfaces;
using cytaVex.apps.Module.Clients.Models;
using cytaVex.apps.Module.Clients.Service;
using cytaVex.apps.Module.Clients.ViewModels.Overview.Tabs;
using cytaVex.apps.Module.Clients.Views;
using cytaVex.Clients;
using cytaVex.Clients.Dtos;
using cytaVex.Print;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Windows.Input;
using cytaVex.apps.MVVM.Helpers;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Svg;
using Avalonia.Threading;
using Newtonsoft.Json;
using Svg.Model;



namespace cytaVex.apps.Module.Clients.ViewModels;

public class ClientListViewModel : ViewModelBase, IRoutableViewModel, ILazyLoaderViewModel
{
    #region Fields

    /// <summary>
    /// Route segment made from the first five characters of a new Guid, so it differs per instance.
    /// </summary>
    public string UrlPathSegment { get; } = Guid.NewGuid().ToString()[..5];
    /// <summary>
    /// Set once the first LoadData in InitializeAsync has finished; until then the CurrentPage
    /// subscription does not reload.
    /// </summary>
    private bool _isDataLoaded = false;
    private readonly IPrintService _printService;
    private readonly IClientAppService clientAppService;


    #endregion

    #region Constructors

    /// <summary>
    /// Called with screen null when no host is given. InitializeAsync starts here and is not
    /// awaited, so the constructor returns before the first page is loaded.
    /// </summary>
    public ClientListViewModel(IClientAppService clientAppService, IPrintService printService, IScreen screen = null)
    {
        _printService = printService;
        HostScreen = screen;
        ShowDialogDelete = new Interaction<DeleteWindowViewModel, DeleteWindowViewModel>();

        AddNewClientCommand = ReactiveCommand.CreateFromTask(ShowAddClientView);
        EditClientCommand = ReactiveCommand.CreateFromTask<ClientModel>(ShowEditClientView);
        // Opens the delete dialog for a client. The dialog gets a callback that deletes that
        // client's Dto only if the dialog runs it.
        DeleteClientCommand = ReactiveCommand.CreateFromTask<ClientModel>(async x =>
        {
            if (_isGoingToOverView)
            {
                return;
            }

            var model = new DeleteWindowViewModel(() => DeleteClient(x.Dto));
            await ShowDialogDelete.Handle(model);
        });

        // Reads the company settings first, then prints the client's Dto with the CM_CLIENT
        // template under the CRM module.
        PrintClientCommand = ReactiveCommand.CreateFromTask<ClientModel>(async x =>
{
    var companySetting = await ApplicationServiceProvider.ConfigurationAppService.GetComapnySetting();
    await _printService.Print(PrintTemplateType.CM_CLIENT, ModuleType.CRM, x.Dto, companySetting);
});

        NextPageCommand = ReactiveCommand.Create(NextPage);
        PreviousPageCommand = ReactiveCommand.Create(PreviousPage);

        this.clientAppService = clientAppService;

        // Any raise of the clients-list update, including the one in DeleteClient, reloads the
        // current page.
        ServiceNotifications.Instance.ClientsListUpdateEvent += async (sender, args) =>
        {
            await LoadData();
        };

        CurrentPage = 1;
        SortClientVm = new SortClientPopupViewModel(this);
        FilterClientVm = new FilterClientPopupViewModel(this);

        // Faults from initialisation go, flattened, to ReactiveUI's exception handler.
        InitializeAsync().ContinueWith(t =>
        {
            if (t.Exception != null)
            {
                RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
            }
        }, TaskScheduler.Default);
    }

    public async Task InitializeAsync()
    {
        // WhenAnyValue emits the current value as soon as it subscribes. Because _isDataLoaded is
        // still false then, the page subscription does not start a second load next to the
        // LoadData call below.
        Loaded(false);

        // Runs on both page and total changes, so the text and buttons stay in sync. For example,
        // page 2 with 3 total pages gives "2 of 3".
        this.WhenAnyValue(x => x.CurrentPage, x => x.TotalPages).Subscribe(_ =>
        {
            UpdatePageNavigationStatus();
            PaginationText = $"{CurrentPage} of {TotalPages}";
        });
        this.WhenAnyValue(x => x.CurrentPage).Subscribe(async _ =>
        {
            if (_isDataLoaded)
            {
                await LoadData();
            }
        });

        // SelectedClient is set back to null after the overview closes, which lets the same client
        // be picked again. WhereNotNull drops that reset so it does not open anything.
        this.WhenAnyValue(x => x.SelectedClient).WhereNotNull().Subscribe(async _ =>
        {
            if (_isGoingToOverView)
            {
                return;
            }

            // Held true while the overview is open, so add, edit, delete and a second selection do
            // nothing.
            _isGoingToOverView = true;
            var model = new ClientOverviewViewModel(SelectedClient?.Dto, _printService, SelectedClient);
            await SlidingContentService.Instance
                .OpenSlidingContentAsync<ClientOverviewViewModel>(model, isMain: false, hasOverlayHeader: true);
            SelectedClient = null;

            _isGoingToOverView = false;
        });

        // With no export type chosen yet, CSV becomes the default so an icon is shown.
        if (string.IsNullOrEmpty(SelectedExportName))
        {
            await ExportAs("CSV");
        }

        if (!_isDataLoaded)
        {
            await LoadData();
            _isDataLoaded = true;
        }

        Loaded(true);
    }

    #endregion

    #region Properties

    [Reactive] public bool IsLoaded { get; set; }
    public event EventHandler<bool> LoadedEvent;

    /// <summary>
    /// Sets IsLoaded and raises LoadedEvent with the same value, so bound views and event listeners
    /// see the same state.
    /// </summary>
    private void Loaded(bool isLoaded)
    {
        IsLoaded = isLoaded;
        LoadedEvent?.Invoke(this, IsLoaded);
    }

    [Reactive] public SortClientPopupViewModel SortClientVm { get; set; }

    [Reactive] public FilterClientPopupViewModel FilterClientVm { get; set; }

    /// <summary>
    /// The unfiltered clients of the current page. ClientList is always rebuilt from it by
    /// FilterClients.
    /// </summary>
    [Reactive] public List<ClientModel> _fullClientList { get; set; }

    [Reactive] public ObservableCollection<ClientModel> ClientList { get; set; }

    [Reactive] public string PaginationText { get; set; }

    [Reactive] public int TotalPages { get; set; }

    [Reactive] public int CurrentPage { get; set; }

    [Reactive] public bool CanGoToNextPage { get; set; }

    [Reactive] public bool CanGoToPreviousPage { get; set; }

    [Reactive] public string TotalItems { get; set; }

    /// <summary>
    /// Total client count from the service, used for the page count and the results text.
    /// </summary>
    private int OverAllCount = 0;
    private bool _isGoingToOverView = false;

    #endregion

    #region Interactions

    public Interaction<DeleteWindowViewModel, DeleteWindowViewModel> ShowDialogDelete { get; }
    public IScreen HostScreen { get; }

    #endregion

    #region Commands

    [Reactive] public ClientModel SelectedClient { get; set; }
    public ReactiveCommand<Unit, Unit> AddNewClientCommand { get; }
    public ReactiveCommand<ClientModel, Unit> EditClientCommand { get; }
    public ReactiveCommand<ClientModel, Unit> DeleteClientCommand { get; }
    public ReactiveCommand<ClientModel, Unit> PrintClientCommand { get; }
    public ICommand NextPageCommand { get; }
    public ICommand PreviousPageCommand { get; }

    #endregion

    #region Functions

    /// <summary>
    /// Does nothing when CanGoToNextPage is false, for example on the last page.
    /// </summary>
    private void NextPage()
    {
        if (CanGoToNextPage)
        {
            CurrentPage++;
            LoadData();
        }
    }

    private void PreviousPage()
    {
        if (CanGoToPreviousPage)
        {
            CurrentPage--;
            LoadData();
        }
    }

    /// <summary>
    /// Requests one page. With CurrentPage 3 and PageSize 20, SkipCount is 40, so items 41 to 60
    /// are fetched.
    /// </summary>
    private async Task LoadData()
    {

        Loaded(false);
        var clients = await ApplicationServiceProvider.ClientAppService.GetAllAsync(new PagedClientResultRequestDto
        {
            MaxResultCount = PageSize,
            SkipCount = (CurrentPage - 1) * PageSize
        });
        // If the service returns null, the lists, counts and pages keep their old values and only
        // the loaded state is reset.
        if (clients != null)
        {
            _fullClientList = clients.Items.Select(ClientModel.ToClientModel).ToList();

            // Groups and tags are assigned before filtering, so the filter can match on them.
            await LoadCategoriesInfo();

            // Reapplies the stored filter, which may be null, so the filter stays in place across
            // page changes and reloads.
            await FilterClients(FilterClientModel);

            // This call is not awaited, so pictures fill in after the page is
            // already shown and after Loaded(true).
            LazyLoadClientInfos();

            OverAllCount = await ApplicationServiceProvider.ClientAppService.GetClientsCountAsync();
            // Rounds up so a partial last page still counts. For example, 45 clients with PageSize
            // 20 give ceil(2.25) = 3 pages.
            TotalPages = (int)Math.Ceiling((double)OverAllCount / PageSize);
            // The first number is the count on this page before filtering, not the filtered count.
            TotalItems = $"Showing Results {_fullClientList.Count} of {OverAllCount}";

            UpdatePageNavigationStatus();
        }

        Loaded(true);
    }

    /// <summary>
    /// With page 1 of 3, only next is enabled. With 0 total pages (no clients), both are off.
    /// </summary>
    private void UpdatePageNavigationStatus()
    {
        CanGoToNextPage = CurrentPage < TotalPages;
        CanGoToPreviousPage = CurrentPage > 1;
    }

    /// <summary>
    /// Fills the filter popup's groups, professions and tags, and links each client to its group
    /// and tag models. Professions are only passed to the popup here.
    /// </summary>
    private async Task LoadCategoriesInfo()
    {
        var groups = await ApplicationServiceProvider.GroupAppService.GetAllGroupDto();
        await FilterClientVm.SetGroups(groups);

        foreach (var client in _fullClientList)
        {
            // Clients with no group id, or one matching no loaded group, keep their existing
            // Group.
            if (client.Dto?.GroupId != null)
            {
                var group = groups.FirstOrDefault(g => g.Id == client.Dto.GroupId);

                if (group is not null)
                {
                    client.Group = new ContactGroupModel()
                    {
                        Name = group.Name,
                        Dto = group,
                    };
                }
            }
        }

        var professions = await ApplicationServiceProvider.ProfessionsAppService.GetAllProfessionDto();
        await FilterClientVm.SetProfessions(professions);

        var modelTags = await ApplicationServiceProvider.TagAppService.GetAllTagDto();
        await FilterClientVm.SetTags(modelTags);

        foreach (var client in _fullClientList)
        {
            // Clients with no stored tag ids keep their existing Tags.
            if (string.IsNullOrEmpty(client.Dto?.TagIds))
            {
                continue;
            }

            var ids = new List<Guid>();

            // TagIds holds a JSON list of Guids. If it cannot be parsed, ids stays an empty list
            // and the client gets no tags.
            try
            {
                ids = JsonConvert.DeserializeObject<List<Guid>>(client.Dto.TagIds);
            }
            catch
            {
            }

            var tags = new ObservableCollection<TagModel>();

            // Ids with no matching tag give null from FirstOrDefault, and OfType drops those
            // nulls.
            var clientTags = ids.Select(tagId => modelTags.FirstOrDefault(t => t.Id == tagId)).OfType<TagDto>();

            foreach (var tag in clientTags)
            {
                SolidColorBrush color;
                try
                {
                    // A tag colour string that Avalonia cannot parse falls back to gray instead of
                    // failing the load.
                    color = new SolidColorBrush(Avalonia.Media.Color.Parse(tag.Color), 1);
                }
                catch
                {
                    color = new SolidColorBrush(Avalonia.Media.Colors.Gray, 1);
                }

                tags.Add(new TagModel()
                {
                    Name = tag.Name,
                    Color = color,
                    Dto = tag
                });
            }

            client.Tags = tags;

            // Stored ids that matched no existing tag are written back without them. For example,
            // stored [A, B] where only A exists saves [A].
            var newIds = client.Tags.Select(t => t.Dto.Id).ToList();
            var removedTags = ids.Except(newIds).ToList();

            if (removedTags.Any())
            {
                // Not awaited, so the update runs while loading goes on.
                RemoveUnusedTags(client);
            }
        }
    }

    /// <summary>
    /// Saves the client's current tag ids as JSON into its Dto and sends an edit of the whole
    /// mapped Dto. Any failure is swallowed, leaving the server unchanged.
    /// </summary>
    private async Task RemoveUnusedTags(ClientModel client)
    {
        try
        {
            var tagIds = client.Tags.Select(t => t.Dto.Id).ToList();
            client.Dto.TagIds = JsonConvert.SerializeObject(tagIds);

            var dto = new EditClientDto();
            ObjectMapper.Map(client.Dto, dto);
            await ApplicationServiceProvider.ClientAppService.UpdateAsync(dto);
        }
        catch
        {
        }
    }

    private async Task LazyLoadClientInfos()
    {
        // An empty page starts no picture loads.
        if (!_fullClientList.Any())
            return;

        // Only clients that have a Dto and a profile picture id get a picture load.
        var clientList = _fullClientList
            .Where(c =>
            {
                if (c.Dto is null)
                {
                    return false;
                }

                return c.Dto.ProfilePictureId.HasValue;
            }).ToList();

        // Aufteilen der Arrays in 4 gleiche Teile
        int batchSize = (int)Math.Ceiling((double)clientList.Count / 4);

        Task[] tasks = clientList
            .Select((client, index) => new { client, index })
            .GroupBy(x => x.index / batchSize)
            .Take(4) // Sicherstellen, dass maximal 4 Batches erstellt werden
            .Select(g => g.Select(x => x.client).ToList())
            .Select(batch => Task.Run(async () =>
            {
                // Inside a batch, each client's fetch runs as its own task, so the batches do not
                // run one client at a time.
                await System.Threading.Tasks.Task.WhenAll(batch.Select(client => Task.Run(async () =>
                {
                    if (client.Dto.ProfilePictureId == null)
                    {
                        return;
                    }

                    try
                    {
                        var file = await ApplicationServiceProvider.FilesService.GetFile((Guid)client.Dto.ProfilePictureId);
                        // The bitmap is decoded on the worker thread, and only the property
                        // assignment is posted to the UI thread.
                        var bitmap = new Avalonia.Media.Imaging.Bitmap(StreamBytesConvert.ToStream(file.Content));
                        Dispatcher.UIThread.Post(() =>
                        {
                            client.ProfilePicture = bitmap;
                            client.IsProfilePictureLoaded = true;
                        });
                    }
                    catch (Exception)
                    {
                    }
                })));
            }))
            .ToArray();

        await Task.WhenAll(tasks);
    }

    private async Task ShowAddClientView()
    {
        if (_isGoingToOverView)
        {
            return;
        }

        // A null argument opens the form empty for a new client.
        var model = new AddClientViewModel(null) { PageName = "AddClient" };
        var result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddClientViewModel>(model, isMain: false, hasOverlayHeader: false);

        // A null result means the page closed without saving, so no reload is done.
        if (result == null)
        {
            return;
        }

        await LoadData();
    }

    private async Task ShowEditClientView(ClientModel client)
    {
        if (_isGoingToOverView)
        {
            return;
        }

        // The Dto is mapped to a ClientsLocal so the form edits a separate object, and the list is
        // only refreshed if the form returns a result.
        var c = ObjectMapper.Map<ClientsLocal>(client.Dto);
        var model = new AddClientViewModel(c) { PageName = "EditClient" };
        var result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddClientViewModel>(model, isMain: false, hasOverlayHeader: false);

        if (result == null)
        {
            return;
        }

        await LoadData();
    }

    /// <summary>
    /// Handler for ShowDialogDelete. Outside a classic desktop lifetime it returns without setting
    /// an output or reloading.
    /// </summary>
    public async Task DoShowDeleteDialogAsync(IInteractionContext<DeleteWindowViewModel, DeleteWindowViewModel> interaction)
    {
        var dialog = new DeleteWindow
        {
            DataContext = interaction.Input,
        };

        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            return;
        }

        var result = await dialog.ShowDialog<DeleteWindowViewModel>(desktop.MainWindow);
        interaction.SetOutput(result);

        // Reloads after the dialog closes, whether or not the delete was confirmed.
        await LoadData();
    }

    /// <summary>
    /// Same pattern as the delete dialog, for the edit-document page.
    /// </summary>
    public async Task DoShowEditDialogAsync(IInteractionContext<EditDocumentViewModel, EditDocumentViewModel> interaction)
    {
        var dialog = new EditDocumentPage
        {
            DataContext = interaction.Input,
        };

        if (Avalonia.Application.Current.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            return;
        }

        var result = await dialog.ShowDialog<EditDocumentViewModel>(desktop.MainWindow);
        interaction.SetOutput(result);

        await LoadData();
    }

    /// <summary>
    /// Raises the busy flag before the delete; the finally block clears it even when a step throws.
    /// </summary>
    private async Task DeleteClient(GetClientDto client)
    {
        ServiceNotifications.Instance.RaiseIsBusyWithTask(true);

        // Deleting the client comes before removing the project settings and writing the audit
        // logs; the busy flag is cleared when the steps finish or one of them fails.
        try
        {
            await clientAppService.DeleteAsync(client);
            // Raised right after the delete, so the list reload starts before the project settings
            // are removed.
            ServiceNotifications.Instance.RaiseClientsListUpdate();
            await ApplicationServiceProvider.ProjectAppService.RemovedClientAllSettingsAsync(client.Id);
            ApplicationServiceProvider.UserAppService.SaveAuditLogs("RemovedClientAllSettingsAsync", "Project.Project.Service");
            ApplicationServiceProvider.UserAppService.SaveAuditLogs("Delete Client", "Client.Client.Service");
        }
        finally
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
    }

    #endregion

    #region Services

    /// <summary>
    /// Sorts the rows already shown, not _fullClientList, so a later filter or reload brings back
    /// the service order. Any other SortType keeps the current order.
    /// </summary>
    public async Task SortClients(SortType sortType)
    {
        Loaded(false);

        var sortedList = sortType switch
        {
            SortType.NameAscending => ClientList.OrderBy(client => client.FullName),
            SortType.NameDescending => ClientList.OrderByDescending(client => client.FullName),
            _ => ClientList
        };

        ClientList = new ObservableCollection<ClientModel>(sortedList);

        Loaded(true);
    }

    [Reactive] public FilterClientModel FilterClientModel { get; set; }

    /// <summary>
    /// Stores the filter so LoadData can reapply it. A null filter shows the whole page.
    /// </summary>
    public async Task FilterClients(FilterClientModel filterClientModel)
    {
        FilterClientModel = filterClientModel;
        if (filterClientModel == null)
        {
            ClientList =
                new ObservableCollection<ClientModel>(_fullClientList);
            return;
        }

        Loaded(false);
        var filteredList = _fullClientList.Where(client =>
        {
            // Each criterion is checked only when it is set. A client with no group, profession or
            // tags fails a criterion that is set, because its id reads as null.
            if (filterClientModel.GroupId != null && client.Group?.Dto.Id != filterClientModel.GroupId)
                return false;
            if (filterClientModel.ProfessionId != null && client.Profession?.Dto.Id != filterClientModel.ProfessionId)
                return false;
            if (filterClientModel.TagId != null && (client.Tags == null ||
                client.Tags.Any(tag => tag.Dto.Id == filterClientModel.TagId) == false))
                return false;

            return true;
        });

        ClientList = new ObservableCollection<ClientModel>(filteredList);
        Loaded(true);
    }

    #endregion

    #region Services

    [Reactive]
    public SvgImage SelectedExportIcon { get; set; }

    [Reactive]
    public String SelectedExportName { get; set; }

    [Reactive]
    public bool IsExportPopupToggle { get; set; } = false;

    /// <summary>
    /// The getter builds a new command on every read.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ExportCommand => ReactiveCommand.CreateFromTask(Export);

    private async Task Export()
    {
    
    }

    public ReactiveCommand<string, Unit> ExportAsCommand => ReactiveCommand.CreateFromTask<string>(ExportAs);


    /// <summary>
    /// CSV and PDF load their SVG icon from the app's assets. Any other type leaves the icon null
    /// but still stores the name and closes the export popup.
    /// </summary>
    private async Task ExportAs(string asType)
    {
        SelectedExportName = asType;
        SvgSource source = asType switch
        {
            "CSV" => SvgSource.Load(AssetLoader.Open(new Uri("avares://cytaVex.apps.MVVM/Assets/csv_icon.svg"), null), null),
            "PDF" => SvgSource.Load(AssetLoader.Open(new Uri("avares://cytaVex.apps.MVVM/Assets/pdf_icon.svg"), null), null),
            _ => null
        };
        SvgImage image = source == null ? null : new SvgImage()
        {
            Source = source
        };
        SelectedExportIcon = image;
        IsExportPopupToggle = false;
    }

    #endregion
}
