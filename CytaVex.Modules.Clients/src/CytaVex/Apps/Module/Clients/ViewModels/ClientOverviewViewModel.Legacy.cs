/*
 * View model for one client's detail page. It is built from a client DTO, shows the client through
 * tab view models that are created as the selected tab index changes, and offers commands to
 * upload documents, edit, delete, message and close. The constructor starts InitializeAsync
 * without awaiting it. That method loads the profile picture between two LoadedEvent
 * notifications, then starts reacting to tab changes. Edit and delete go through dialogs or
 * sliding content, and the DoShow methods open the matching Avalonia windows for the interactions
 * and set their output.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Windows.Input;
using Abp.Dependency;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using cytaVex.apps.MVVM.Controls.ViewModels;
using cytaVex.apps.MVVM.Controls.Views;
using cytaVex.apps.MVVM.Helpers;
using cytaVex.apps.MVVM.Models;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.Services.Printing;
using cytaVex.apps.MVVM.Utilities;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.MVVM.ViewModels.Interfaces;
using cytaVex.apps.Module.Clients.Models;
using cytaVex.apps.Module.Clients.ViewModels.Overview.Tabs;
using cytaVex.apps.Module.Clients.Views.Overview.Documents;
using cytaVex.Clients;
using cytaVex.Clients.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using Avalonia.Controls;
using System.Reactive.Linq;
using File = cytaVex.Files.File;
using System.Threading.Tasks;
using ReactiveUI.Validation.Extensions;
using Tab = cytaVex.apps.MVVM.Models.Tab;

namespace cytaVex.apps.Module.Clients.ViewModels;

public class ClientOverviewViewModel : ViewModelBase, ILazyLoaderViewModel
{
    /// <summary>
    /// The first five characters of a new GUID string, so each instance gets a short random segment
    /// such as "3f2a9" from "3f2a9c1e-…".
    /// </summary>
    public string UrlPathSegment { get; } = Guid.NewGuid().ToString().Substring(0, 5);
    private readonly IPrintService _printService;
    private readonly IClientAppService _clientAppService;
    public bool IsLoaded { get; set; }

    #region Tabs Viewmodels

    // SelectedTabIndex-> [0=overview, 1=apartments, 2=locaux, 3=parkings, 4=Documents]

    #region Public Properties

    public Interaction<AddClientViewModel, AddClientViewModel> ShowDialogForClient { get; } = null!;

    /// <summary>
    /// The commands read this field when they run, not when they are built, so after
    /// UpdateExistingClientData replaces it they use the reloaded client.
    /// </summary>
    private GetClientDto _clientDto { get; set; }

    [Reactive]
    public ClientModel Client { get; set; }

    [Reactive]
    public ClientOverViewTabViewModel? OverviewTabVm { get; set; } = null!;

    [Reactive]
    public ClientApartmentTabViewModel? ApartmentTabVm { get; set; } = null!;

    [Reactive]
    public ClientParkingTabViewModel? ParkingTabVm { get; set; } = null!;

    [Reactive]
    public ClientLocauxTabViewModel? LocauxTabVm { get; set; } = null!;

    [Reactive]
    public ClientDocumentTabViewModel? DocumentTabVm { get; set; } = null!;

    [Reactive]
    public List<ClientLocaux> LocauxList { get; set; } = null!;

    [Reactive]
    public GetApartmentDto Apartment { get; set; } = null!;

    [Reactive]
        public Tab CurrentTab { get; set; } = null!;

        [Reactive]
        public int SelectedTabIndex { get; set; } = 0;

        #endregion

        #endregion
        public Interaction<AddDocumentViewModel, AddDocumentViewModel> ShowDialog { get; }
        public Interaction<DeleteWindowViewModel, DeleteWindowViewModel> ShowDialogDelete { get; }
        public Interaction<SendMessageWindowViewModel, SendMessageWindowViewModel> ShowSendMessageDialog { get; }

        public ICommand UploadDocumentCommand { get; }
        public ICommand AddNewClientCommand { get; }
        public ICommand EditClientCommand { get; }
        public ICommand DeleteClientCommand { get; }
        public ICommand ClientDetailPageCommand { get; }
        public ReactiveCommand<Unit, Unit> SendMessageCommand { get; }
        public ReactiveCommand<Unit, Unit> ClosePageCommand { get; set; }

        #region Ctor
        
        // ReSharper disable once TooManyDependencies
        public ClientOverviewViewModel(
            GetClientDto clientDto,
            IPrintService printService,
            ClientModel? clientModel = null)
        {
            _clientDto = clientDto;
            
            // A model passed in by the caller is preferred, so a profile picture it already holds
            // is reused and LoadClientData skips the download.
            Client = clientModel ?? ClientModel.ToClientModel(clientDto);
            // Resolved from the Abp container here rather than taken as a constructor parameter.
            _clientAppService = IocManager.Instance.Resolve<IClientAppService>();
            _printService = printService;

            ShowDialog = new Interaction<AddDocumentViewModel, AddDocumentViewModel>();
            ShowDialogDelete = new Interaction<DeleteWindowViewModel, DeleteWindowViewModel>();
            ShowSendMessageDialog = new Interaction<SendMessageWindowViewModel, SendMessageWindowViewModel>();

            UploadDocumentCommand = ReactiveCommand.CreateFromTask(async _ =>
            {
                var dialog = new AddDocumentViewModel(_clientDto);
                await ShowDialog.Handle(dialog);
            });

            // The command parameter is ignored; the client always comes from _clientDto.
            EditClientCommand = ReactiveCommand.CreateFromTask<GetClientDto>(async _ =>
            {
                var viewmodel = new AddClientViewModel(ObjectMapper.Map<ClientsLocal>(_clientDto)) { PageName = "EditClient" };
                var result =
                    await SlidingContentService.Instance.OpenSlidingContentAsync<AddClientViewModel>(viewmodel, false, false);
                // A null result means the sliding content closed without a saved client, so
                // nothing is reloaded.
                if (result == null) return;

                // UpdateExistingClientData is async void, so the command completes before the
                // reload finishes and its errors are not seen here.
                UpdateExistingClientData(_clientDto.Id);
            });

            DeleteClientCommand = ReactiveCommand.CreateFromTask(async _ =>
            {
                // The flag is set on the shared DTO before the dialog opens and stays set even if
                // the user cancels.
                _clientDto.IsDeleteFromAnOtherPage = true;
                // The dialog gets the delete as a callback and decides whether to run it;
                // IsDeleted then reports the outcome.
                var dialog = new DeleteWindowViewModel(() => DeleteClient(_clientDto));
                await ShowDialogDelete.Handle(dialog);
                if (!dialog.IsDeleted)
                    return;

                // The page only closes once deletion is confirmed; a cancelled dialog leaves it
                // open.
                await ClosePage();
            });


            SendMessageCommand = ReactiveCommand.CreateFromTask(async _ =>
            {
                // Client?.ProfilePicture is still null if the picture has not finished loading.
                var dialog = new SendMessageWindowViewModel(
                    _clientDto.Email,
                    _clientDto.FirstName,
                    _clientDto.LastName, 
                    Client?.ProfilePicture);
                await ShowSendMessageDialog.Handle(dialog);
            });

            ClosePageCommand = ReactiveCommand.CreateFromTask(ClosePage);
            
            // The task is not awaited. The continuation runs on the default scheduler and sends
            // any aggregated exception, flattened, to ReactiveUI's global handler.
            InitializeAsync().ContinueWith(
                (t) =>
                {
                    if (t.Exception != null)
                    {
                        RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
                    }
                },
                TaskScheduler.Default);
        }

        #endregion

        #region Private Methods

        public async Task InitializeAsync()
        {
            // LoadedEvent fires with false before loading and true after, so listeners can show a
            // busy state around the picture download.
            Loaded(false);
            await LoadClientData();
            Loaded(true);

            // WhenAnyValue emits the current value when subscribed, so LoadSelectedTab runs at
            // once for the current index and again on every later change.
            this.WhenAnyValue(x => x.SelectedTabIndex)
                .Subscribe(_ => LoadSelectedTab());

            // If the index is already 0, this raises no change, because the subscription has
            // already emitted 0.
            SelectedTabIndex = 0; // Default to first tab (overview)
        }

        public event EventHandler<bool> LoadedEvent;
        void Loaded(bool isLoaded)
        {
            IsLoaded = isLoaded;
            LoadedEvent?.Invoke(this, IsLoaded);
        }

        private async Task LoadClientData()
        {
            // Nothing is fetched when the client has no picture id or the model already holds its
            // picture.
            if (_clientDto.ProfilePictureId == null || Client.IsProfilePictureLoaded) return;

            // Any failure is swallowed and IsProfilePictureLoaded stays false, so a later call,
            // such as after an edit, tries again.
            try
            {
                var fileKey = await ApplicationServiceProvider.FilesService.GetFile(_clientDto.ProfilePictureId.Value);
                var userImage = new Bitmap(StreamBytesConvert.ToStream(fileKey.Content));
                // The bitmap is decoded on the current thread, and only the property updates are
                // posted to the UI thread.
                Dispatcher.UIThread.Post(() =>
                {
                    Client.ProfilePicture = userImage;
                    Client.IsProfilePictureLoaded = true;
                });
            }
            catch (Exception )
            {
            }
        }

        private void LoadSelectedTab()
        {
            // The overview tab view model is rebuilt every time index 0 is selected. The other
            // tabs are built once with ??= and reused, and indices outside 0–4 do nothing.
            switch (SelectedTabIndex)
            {
                case 0: // Overview
                    OverviewTabVm = new ClientOverViewTabViewModel(this);
                    break;

                case 1: // Apartments
                    ApartmentTabVm ??= new ClientApartmentTabViewModel(this, _printService);
                    break;

                case 2: // Locaux
                    LocauxTabVm ??= new ClientLocauxTabViewModel(this, _printService);
                    break;

                case 3: // Parkings
                    ParkingTabVm ??= new ClientParkingTabViewModel(this, _printService);
                    break;

                case 4: // Documents
                    DocumentTabVm ??= new ClientDocumentTabViewModel(this);
                    break;
            }
        }

        // ReSharper disable once AsyncVoidMethod
        private async void UpdateExistingClientData(Guid id)
        {
            // Both the DTO and the Client model are replaced, then LoadClientData fetches the
            // picture for the new model if it needs one.
            _clientDto = await ApplicationServiceProvider.ClientAppService.GetClientByIdAsync(id);
            Client = ClientModel.ToClientModel(_clientDto);
            await LoadClientData();
        }


        private async Task ClosePage()
        {
            // Nothing is awaited, so the returned task completes as soon as the close call
            // returns.
            SlidingContentService.Instance.CloseSlidingContent(this);
        }

        #endregion

        #region Delete Client

        private async Task DeleteClient(GetClientDto client)
        {
            // The busy indicator is turned on here and always turned off in finally. Any exception
            // still propagates to the delete dialog that invoked this callback.
            ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
            try
            {
                await _clientAppService.DeleteAsync(client);
                // The clients list is told to refresh right after the delete, before the project
                // settings are removed and the audit entry is saved.
                ServiceNotifications.Instance.RaiseClientsListUpdate();
                await ApplicationServiceProvider.ProjectAppService.RemovedClientAllSettingsAsync(client.Id);
                
                ApplicationServiceProvider.UserAppService.SaveAuditLogs("Delete Client",
                    "Client.Client.Service");
            }
            finally
            {
                ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
            }
        }
        #endregion
        #region DoShow Dialog

        public async Task DoShowUploadDocDialogAsync(IInteractionContext<AddDocumentViewModel, AddDocumentViewModel> interaction)
        {
            var dialog = new AddDocumentPage
            {
                DataContext = interaction.Input
            };

            // Outside a classic desktop lifetime the method returns without calling SetOutput.
            if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop) return;

            var result = await dialog.ShowDialog<AddDocumentViewModel?>(desktop.MainWindow);
            interaction.SetOutput(result);

            // Refreshes the documents tab after the dialog closes, whatever the result. The
            // returned task is not awaited.
            DocumentTabVm.InitializeAsync();
        }

        public async Task DoShowDeleteDialogAsync(IInteractionContext<DeleteWindowViewModel, DeleteWindowViewModel> interaction)
        {
            var dialog = new DeleteWindow
            {
                DataContext = interaction.Input
            };

            // As with the upload dialog, no output is set when there is no desktop main window.
            if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
                return;
                    
            var result = await dialog.ShowDialog<DeleteWindowViewModel?>(desktop.MainWindow);
            interaction.SetOutput(result);
        }
        
        /// <summary>
        /// Static because it touches no instance state; it only builds the window from the
        /// interaction input and returns its result.
        /// </summary>
        public static async Task DoShowSendMessageDialogAsync(IInteractionContext<SendMessageWindowViewModel, SendMessageWindowViewModel> interaction)
        {
            var dialog = new SendMessageWindow
            {
                DataContext = interaction.Input
            };

            if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
                return;
                    
            var result = await dialog.ShowDialog<SendMessageWindowViewModel?>(desktop.MainWindow);
            interaction.SetOutput(result);
        }
        #endregion
    }
