/*
 * Backs a paged, searchable client list in an Avalonia desktop app. LoadData asks the server for
 * one page using the search text, the "mine" scope, the filter and the sort, then swaps in a new
 * ClientList and fills in groups, tags, owners and profile pictures in the background. Search, the
 * mine toggle, filters, external update events, import and finished add/edit/delete dialogs all
 * lead back to LoadData. Opening a client, adding, editing and the delete dialog share one
 * single-slot semaphore, and a click that finds it taken is dropped rather than queued.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Module.Clients.Models;
using CytaVex.Apps.Module.Clients.Views;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Files;
using CytaVex.Users;

namespace CytaVex.Apps.Module.Clients.ViewModels
{
    /// <summary>
    /// Paging state (CurrentPage, PageSize, PageSkipCount, CurrentSort) and the
    /// Loaded/UpdatePagingTotals helpers are inherited; LoadData is the single place that turns
    /// them into a server request.
    /// </summary>
    public class ClientListViewModel : PagedListViewModelBase, IRoutableViewModel
    {
        /// <summary>
        /// Set after the first successful OnLoadAsync load, so later activations reuse the rows
        /// already shown instead of reloading.
        /// </summary>
        private bool _isDataLoaded;
        private readonly CytaVex.Crm.IClientImportAppService _importAppService;
        /// <summary>
        /// One slot, taken with WaitAsync(0): a second open, add, edit or delete started while one
        /// is in progress returns at once instead of waiting its turn.
        /// </summary>
        private readonly SemaphoreSlim _navigationLock = new(1, 1);
        private readonly IClientAppService clientAppService;
        private readonly IGroupAppService _groupAppService;
        private readonly IProfessionAppService _professionAppService;
        private readonly ITagAppService _tagAppService;
        private readonly CytaVex.Projects.IProjectAppService _projectAppService;
        private readonly CytaVex.Users.IUserAppService _userAppService;
        private readonly IFilesService _filesService;

        /// <summary>
        /// Rows of the page currently shown; LoadData replaces the list as a whole rather than
        /// editing it, and the hydration methods read it to decorate those rows.
        /// </summary>
        private List<ClientModel> _page = new();

        protected override IReadOnlyCollection<string> WatchedEntities => new[] { "Client" };

        public ClientListViewModel(IClientAppService clientAppService, IGroupAppService groupAppService,
            IProfessionAppService professionAppService, ITagAppService tagAppService,
            CytaVex.Projects.IProjectAppService projectAppService,
            CytaVex.Users.IUserAppService userAppService, IFilesService filesService, CytaVex.Crm.IClientImportAppService importAppService, IScreen? screen = null)
        {
            // Takes the first five hex characters of a fresh GUID as this instance's route
            // segment.
            UrlPathSegment = Guid.NewGuid().ToString().Substring(0, 5);
            // Set before the search subscription below, whose Skip(1) then discards this initial
            // empty value so construction doesn't trigger a reload.
            SearchText = "";
            _importAppService = importAppService;
            _groupAppService = groupAppService;
            _professionAppService = professionAppService;
            _tagAppService = tagAppService;
            _projectAppService = projectAppService;
            _userAppService = userAppService;
            _filesService = filesService;
            HostScreen = screen;
            ShowDialogDelete = new();
            AddNewClientCommand = ReactiveCommand.CreateFromTask(ShowAddClientView);
            EditClientCommand = ReactiveCommand.CreateFromTask<ClientModel>(ShowEditClientView);
            // The lock covers only the confirmation interaction; the actual deletion runs inside
            // the callback handed to ConfirmationViewModel.
            DeleteClientCommand = ReactiveCommand.CreateFromTask<ClientModel>(async x =>
            {
                if (!await _navigationLock.WaitAsync(0))
                    return;

                try
                {
                    await ShowDialogDelete.Handle(new ConfirmationViewModel(
                        async () => await DeleteClient(x.Dto),
                        LanguageLocalizer.Instance["AreYouSureYouWantToDelete"],
                        ConfirmationNature.Delete));
                }
                finally
                {
                    _navigationLock.Release();
                }
            });
            // A new per-call print service is created on every invocation, so no print state
            // carries over between clients.
            PrintClientCommand = ReactiveCommand.CreateFromTask<ClientModel>(async x =>
            {
                await ApplicationServiceProvider
                    .CreatePerCallService<CytaVex.Print.Documents.ISheetDocumentService>()
                    .OpenClientAsync(x.Dto);
            });

            // The picker is given the "client" scope and calls back with the chosen document key,
            // which is then rendered for this row's DTO.
            PrintLetterCommand = ReactiveCommand.CreateFromTask<ClientModel>(x =>
                CompanyDocumentPicker.OpenAsync("client",
                    key => ApplicationServiceProvider
                        .CreatePerCallService<CytaVex.Print.Documents.ICompanyLetterService>()
                        .OpenForClientAsync(key, x.Dto)));

            this.clientAppService = clientAppService;

            CurrentPage = 1;
            Columns = DeclareColumns();

            // The filter popup receives this view model so its choices can be applied back to the
            // list.
            FilterClientVm = new FilterClientPopupViewModel(this);

            // Typing "abc" quickly yields one reload, 300 ms after the last keystroke; Throttle
            // emits off the UI thread, hence ObserveOn before touching bound properties, and a new
            // search always restarts at page 1.
            this.WhenAnyValue(x => x.SearchText)
                .Skip(1)
                .Throttle(TimeSpan.FromMilliseconds(300))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(text =>
                {
                    CurrentPage = 1;
                    LoadData();
                });

            // "Mine" toggle -> reload from page 1 (scope change, not pagination)
            this.WhenAnyValue(x => x.IsShowingMine)
                .Skip(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(mine =>
                {
                    CurrentPage = 1;
                    LoadData();
                });

            // The record raises this after an edit or a delete made there: the current page reloads.
            ServiceNotifications.Instance.ClientsListUpdateEvent += async (_, _) => await LoadData();

            BeginLoading();
        }

        /// <summary>
        /// Runs on each activation: wires row selection to the client overview panel, then loads
        /// data only the first time.
        /// </summary>
        protected override async Task OnLoadAsync()
        {
            // WhereNotNull ignores the reset to null done after opening, and the 100 ms throttle
            // collapses rapid selection changes into one open.
            this.WhenAnyValue(x => x.SelectedClient).WhereNotNull().Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async (ClientModel v) =>
                {
                    // Open the client only with read permission (the Clients
                    // view screen).
                    if (!PermissionConverter.CheckPermission("Permissions.Clients.Clients.View"))
                        return;

                    // A click wants attention NOW: drop it if a stale open
                    // (or its close animation) still holds the lock — never
                    // queue it to fire after whatever the user did meanwhile.
                    if (!await _navigationLock.WaitAsync(0))
                        return;

                    try
                    {
                        var slidingContentService = SlidingContentService.Instance;
                        await slidingContentService.OpenSlidingContentAsync<ClientOverviewViewModel>(
                            ApplicationServiceProvider.CreateInstance<ClientOverviewViewModel>(SelectedClient?.Dto, SelectedClient), false, true);

                        // Clearing the selection lets the same row be clicked again later;
                        // WhenAnyValue only emits on a change, so a row left selected could not
                        // reopen.
                        SelectedClient = null;
                    }
                    finally
                    {
                        _navigationLock.Release();
                    }
                });

            if (!_isDataLoaded)
            {
                await LoadData();
                _isDataLoaded = true;
            }
        }

        [Reactive]
        public FilterClientPopupViewModel FilterClientVm { get; set; }

        [Reactive]
        public ObservableCollection<ClientModel> ClientList { get; set; }

        /// <summary>
        /// Declares the list's columns under the "Clients" set; each column binds either a
        /// ClientModel property through nameof or a plain string key.
        /// </summary>
        private static ListColumnSet DeclareColumns()
        {
            return new ListColumnSet(
                "Clients",
                null,
                true,
                new ColumnOption("Name", "Contact", true, true, true),
                new ColumnOption("Phone", nameof(ClientModel.Phone), true, false, true),
                new ColumnOption("Address", nameof(ClientModel.Address), true, false, true),
                new ColumnOption("Group", nameof(ClientModel.Group), true),
                new ColumnOption("Owner", "AssignmentOwner", true),
                new ColumnOption("Status", nameof(ClientModel.Status), true, false, true),
                new ColumnOption("FollowUp", "FollowUp", true, false, true),
                new ColumnOption("Tags", nameof(ClientModel.Tags), true)
            );
        }

        public Interaction<ConfirmationViewModel, ConfirmationViewModel> ShowDialogDelete { get; }
        public string UrlPathSegment { get; }
        public IScreen HostScreen { get; }

        [Reactive]
        public ClientModel? SelectedClient { get; set; }

        public ReactiveCommand<Unit, Unit> AddNewClientCommand { get; }
        public ReactiveCommand<ClientModel, Unit> EditClientCommand { get; }
        public ReactiveCommand<ClientModel, Unit> DeleteClientCommand { get; }
        public ReactiveCommand<ClientModel, Unit> PrintClientCommand { get; }
        public ReactiveCommand<ClientModel, Unit> PrintLetterCommand { get; }

        /// <summary>
        /// Lets the inherited paging (page changes, sorting) reload through the same LoadData path.
        /// </summary>
        protected override Task LoadPageAsync() => LoadData();

        /// <summary>
        /// Returns as soon as the page rows are bound; group, tag, owner and picture hydration is
        /// started without being awaited and fills rows in afterwards.
        /// </summary>
        private async Task LoadData()
        {
            // Keep the current page on refresh. CurrentPage = 1 only when the
            // user explicitly asks (filters / search / mine toggle / delete).
            Loaded(false);

            // Server-side paging: only the current page comes back.
            var clients = await clientAppService.GetAllAsync(new CytaVex.Clients.Dtos.PagedClientResultRequestDto
            {
                MaxResultCount = PageSize,
                SkipCount = PageSkipCount,
                // "Mine" narrows through the shared-entity assignment resolver
                AssignedToUserId = IsShowingMine ? Authorization.AppSession.State.UserId : null,
                Keyword = SearchText?.Trim() ?? string.Empty,
                GroupId = FilterClientModel?.GroupId,
                ProfessionId = FilterClientModel?.ProfessionId,
                TagId = FilterClientModel?.TagId,
                Status = FilterClientModel?.Status,
                OnlyOverdueFollowUps = FilterClientModel?.OnlyOverdueFollowUps ?? false,
                SortKey = CurrentSort?.Key,
                SortDescending = CurrentSort?.IsDescending ?? false,
            });

            // On a null response the previous page stays displayed, but Loaded(true) below still
            // clears the loading state.
            if (clients is not null)
            {
                _page = clients.Items
                               .Select(ClientModel.ToClientModel)
                               .ToList();

                // A new collection is assigned, not the old one refilled, so the reactive property
                // raises a change and the view rebinds.
                ClientList = new ObservableCollection<ClientModel>(_page);

                // Load associated data (groups, professions, tags)
                LoadCategoriesInfo();

                _ = LazyLoadClientInfos();

                LoadOwnersAsync();

                // Total across all pages plus this page's row count, e.g. 57 matching clients with
                // 20 rows shown, for the pager.
                UpdatePagingTotals(clients.TotalCount, _page.Count);
            }

            Loaded(true);
        }

        /// <summary>
        /// Fetches every group, profession and tag at once, refreshes the filter popup's choices,
        /// and resolves each row's GroupId and JSON TagIds into display models.
        /// </summary>
        private async Task LoadCategoriesInfo()
        {
            var groupsTask = _groupAppService.GetAllGroupDto();
            var professionsTask = _professionAppService.GetAllProfessionDto();
            var tagsTask = _tagAppService.GetAllTagDto();

            await Task.WhenAll(groupsTask, professionsTask, tagsTask);

            // The tasks are already complete after WhenAll, so these awaits only unwrap their
            // results.
            var groups = await groupsTask;
            var professions = await professionsTask;
            var tags = await tagsTask;

            await FilterClientVm.SetGroups(groups);
            foreach (var client in _page)
            {
                if (client.Dto?.GroupId != null)
                {
                    // A GroupId with no matching group leaves the row's Group unchanged.
                    var matchingGroup = groups.FirstOrDefault(g => g.Id == client.Dto.GroupId);

                    if (matchingGroup != null)
                    {
                        client.Group = new ContactGroupModel
                        {
                            Name = matchingGroup.Name,
                            Dto = matchingGroup,
                        };
                    }
                }
            }

            await FilterClientVm.SetProfessions(professions);

            await FilterClientVm.SetTags(tags);

            foreach (var client in _page)
            {
                if (!string.IsNullOrEmpty(client.Dto?.TagIds))
                {
                    var tagIds = new List<Guid>();
                    // TagIds holds a JSON array of GUIDs; malformed JSON is swallowed and leaves
                    // the empty list, so the row shows no tags.
                    try
                    {
                        tagIds = JsonConvert.DeserializeObject<List<Guid>>(client.Dto.TagIds);
                    }
                    catch
                    {
                    }

                    var matchingTags = new ObservableCollection<TagModel>();

                    // Ids with no matching tag map to null and are dropped by OfType, so only
                    // existing tags are shown.
                    foreach (var tag in tagIds.Select(tagId => tags.FirstOrDefault(t => t.Id == tagId)).OfType<TagDto>())
                    {
                        SolidColorBrush colorBrush;
                        // Tag colours are parsed as colour strings such as "#FF0000"; anything
                        // unparseable falls back to gray instead of failing the row.
                        try
                        {
                            colorBrush = new SolidColorBrush(Color.Parse(tag.Color));
                        }
                        catch
                        {
                            colorBrush = new SolidColorBrush(Colors.Gray);
                        }

                        matchingTags.Add(new TagModel
                        {
                            Name = tag.Name,
                            Color = colorBrush,
                            Dto = tag,
                        });
                    }

                    client.Tags = matchingTags;

                    // Ids stored on the client that no longer match a tag: stored [A, B, C] with
                    // only A and C existing gives [B], which triggers a save rewriting TagIds to
                    // [A, C].
                    var tagRemoveList = tagIds.Except(client.Tags.Select(t => t.Dto.Id).ToList()).ToList();

                    if (tagRemoveList.Any())
                    {
                        RemoveUnusedTags(client);
                    }
                }
            }

        }

        /// <summary>
        /// Writes the surviving tag ids back into the DTO as JSON, maps it onto an EditClientDto
        /// and saves it; any failure is swallowed so the list keeps displaying.
        /// </summary>
        private async Task RemoveUnusedTags(ClientModel client)
        {
            try
            {
                var tagIds = client.Tags.Select(t => t.Dto.Id).ToList();
                client.Dto.TagIds = JsonConvert.SerializeObject(tagIds);

                var editClientDto = new EditClientDto();
                ObjectMapper.Map(client.Dto, editClientDto);

                await clientAppService.UpdateAsync(editClientDto);
            }
            catch
            {
            }
        }

        private async Task LoadOwnersAsync()
        {
            // Snapshot: LoadData reassigns _page; don't mutate rows invisibly.
            var rows = _page;
            if (rows.Count == 0) return;
            try
            {
                // Returns a map from client id to the owner's user id for this page's clients.
                var owners = await ApplicationServiceProvider
                    .CreatePerCallService<CytaVex.Collaboration.IEntityAssignmentService>()
                    .GetOwnersAsync("client", rows.Select(row => row.Dto.Id).ToList());
                // With no owners at all, OwnerName is left as it was on every row.
                if (owners.Count == 0) return;
                // ToDictionary throws on a repeated UserId; that exception lands in the catch
                // below and only logs a warning.
                var people = (await CytaVex.Apps.MVVM.ViewModels.CompanyPeople.ReadAsync())
                    .ToDictionary(person => person.UserId, person => person.Name);
                // A row with no owner gets an empty name; an owner missing from the people list is
                // passed to Display as null.
                foreach (var row in rows)
                    row.OwnerName = owners.TryGetValue(row.Dto.Id, out var userId)
                        ? CytaVex.Apps.MVVM.ViewModels.CompanyPeople.Display(
                            people.TryGetValue(userId, out var name) ? name : null)
                        : string.Empty;
            }
            // Tolerant hydration: a transient resolver failure only logs a
            // warning instead of failing the page load.
            catch (Exception ex)
            {
                AppLog.Warning("Owners unavailable for the client list: {Message}", ex.Message);
            }
        }

        /// <summary>
        /// Downloads profile pictures for rows that have one, spread over at most four thread-pool
        /// batches, and posts each bitmap to the UI thread as it arrives.
        /// </summary>
        private async Task LazyLoadClientInfos()
        {
            if (!_page.Any()) return;

            var clientsToProcess = _page
                .Where(c => c.Dto?.ProfilePictureId is not null)
                .ToList();

            // Ten clients with pictures give batchSize 3, and index / 3 splits them 3, 3, 3, 1;
            // with none, the grouping below sees no items and never divides by zero.
            var batchSize = (int)Math.Ceiling(clientsToProcess.Count / 4.0);

            var batches = clientsToProcess
                .Select((client, index) => new { client, index })
                .GroupBy(x => x.index / batchSize)
                .Take(4)
                .Select(g => g.Select(x => x.client).ToList())
                .ToList();

            await Task.WhenAll(batches.Select(batch => Task.Run(async () =>
            {
                // Each client in a batch gets its own task, so within a batch the downloads also
                // run side by side.
                await Task.WhenAll(batch.Select(client => Task.Run(async () =>
                {
                    if (client.Dto?.ProfilePictureId is null) return;

                    try
                    {
                        var file = await _filesService.GetFile(client.Dto.ProfilePictureId.Value);
                        // The bitmap is decoded on the worker thread; only the property
                        // assignments are posted to the UI thread.
                        var bitmap = new Bitmap(StreamBytesConvert.ToStream(file.Content));

                        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                        {
                            client.ProfilePicture = bitmap;
                            client.IsProfilePictureLoaded = true;
                        });
                    }
                    catch (Exception)
                    {
                    }
                })));
            })));
        }

        /// <summary>
        /// Holds the lock for the panel's whole lifetime plus the reload, so other opens are
        /// dropped until it closes; a null result means cancelled and skips the reload.
        /// </summary>
        private async Task ShowAddClientView()
        {
            // A click wants attention: never queue it behind a closing panel.
            if (!await _navigationLock.WaitAsync(0))
                return;

            try
            {
                var viewModel = ApplicationServiceProvider.CreateInstance<AddClientViewModel>();
                viewModel.PageName = "AddClient";
                var slidingContentService = SlidingContentService.Instance;
                var contentResult = await slidingContentService.OpenSlidingContentAsync(viewModel, false, false);
                if (contentResult == null) return;

                await LoadData();
            }
            finally { _navigationLock.Release(); }
        }

        /// <summary>
        /// Reuses the add view model in edit mode, seeded with the row's DTO mapped to
        /// ClientsLocal, and reloads the current page only when the panel returns a result.
        /// </summary>
        private async Task ShowEditClientView(ClientModel client)
        {
            if (!await _navigationLock.WaitAsync(0))
                return;

            try
            {
                var viewModel = ApplicationServiceProvider.CreateInstance<AddClientViewModel>(
                    ObjectMapper.Map<ClientsLocal>(client.Dto));
                viewModel.PageName = "EditClient";
                var slidingContentService = SlidingContentService.Instance;
                var contentResult = await slidingContentService.OpenSlidingContentAsync(viewModel, false, false);
                if (contentResult == null) return;

                await LoadData();
            }
            finally { _navigationLock.Release(); }
        }


        /// <summary>
        /// Handler for ShowDialogDelete: shows the confirmation window modally over the main window
        /// with the interaction input as its data context, returns the result as the interaction
        /// output, then reloads.
        /// </summary>
        public async Task DoShowDeleteDialogAsync(
            IInteractionContext<ConfirmationViewModel, ConfirmationViewModel> interaction)
        {
            var window = new ConfirmationWindow
            {
                DataContext = interaction.Input
            };

            if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime
                desktop) return;
            var result = await window.ShowDialog<ConfirmationViewModel>(desktop.MainWindow);
            interaction.SetOutput(result);

            // Only an explicit non-confirmation skips the reload; a null result does not match
            // this pattern, so the list still reloads.
            if (result is { IsConfirmed: false }) return;

            await LoadData();
        }

        /// <summary>
        /// Asks the server whether the client can be deleted; the reply is a flag plus a
        /// localization key explaining a refusal.
        /// </summary>
        private async Task DeleteClient(GetClientDto client)
        {
            var result = await clientAppService.CheckIfClientCanBeDeleted(client.Id);

            if (result.Item1 == false)
            {
                var viewModel = new AlertWindowViewModel(LanguageLocalizer.Instance[result.Item2]);

                if (Avalonia.Application.Current!.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime
                    desktop) return;
                await new AlertWindow
                {
                    DataContext = viewModel
                }.ShowDialog(desktop.MainWindow);

                // Thrown after the alert so the deletion steps below never run and the refusal
                // reaches whoever invoked the confirmation callback.
                throw new Exception(@"Client cannot be deleted due to existing dependencies.");
            }

            // The busy indicator wraps the deletion, the project-settings cleanup and the audit
            // entries, and the finally clears it even if a step fails.
            ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
            try
            {
                await clientAppService.DeleteAsync(client.Id);

                await _projectAppService.RemovedClientAllSettingsAsync(client.Id);
                _userAppService.SaveAuditLogs("RemovedClientAllSettingsAsync", "Project.Project.Service");

                _userAppService.SaveAuditLogs("Delete Client", "Client.Client.Service");
            }
            finally
            {
                ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
            }
        }


        [Reactive]
        public string SearchText { get; set; }

        [Reactive]
        public FilterClientModel? FilterClientModel { get; set; }

        [Reactive]
        public bool IsShowingMine { get; set; }

        /// <summary>
        /// Setting FilterClientModel alone triggers nothing; this method stores the filter, returns
        /// to page 1 and reloads.
        /// </summary>
        public async Task FilterClients(FilterClientModel filterClientModel)
        {
            FilterClientModel = filterClientModel;
            CurrentPage = 1;
            await LoadData();
        }

        /// <summary>
        /// Expression-bodied, so every read of this property creates a new command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ImportCommand => ReactiveCommand.CreateFromTask(Import);

        /// <summary>
        /// Shows the import window modally and reloads only if it reports that something was
        /// imported.
        /// </summary>
        private async Task Import()
        {
            if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
                return;
            var viewModel = new ImportClientsViewModel(_importAppService);
            var window = new ImportClientsWindow
            {
                DataContext = viewModel
            };

            await window.ShowDialog(desktop.MainWindow);

            if (viewModel.AnythingImported)
                await LoadData();
        }

        public ReactiveCommand<Unit, Unit> ExportCommand => ReactiveCommand.CreateFromTask(Export);

        /// <summary>
        /// Writes only the rows of the current page, under a local yyyyMMdd date in the file name;
        /// a group not yet resolved exports as empty.
        /// </summary>
        private async Task Export()
        {
            await CsvExporter.ExportAsync(
                $"clients-{DateTime.Now:yyyyMMdd}.csv",
                ["Nom", "Email", "Telephone", "Adresse", "Groupe"],
                ClientList.Select(c => (IReadOnlyList<object?>)new object?[]
                    { c.FullName, c.Email, c.Phone, c.Address, c.Group?.Name }));
        }
    }
}
