/*
 * Loads the signed-in user's companies as display models and shows one as the current company,
 * with the others in a sidebar list. A load runs once from the constructor and again each time the
 * context service raises CompaniesDetailsChanged, until Deactivate removes the handler. Service
 * calls run off the UI thread, and bound state is replaced on the UI thread. Choosing another
 * company goes through a confirmation dialog, which stores the choice in the context service and
 * the app settings and rebuilds the sidebar from the full list.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Company;
using CytaVex.Company.Services;
using CytaVex.Files;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Reactive.Linq;

namespace CytaVex.Apps.ViewModels.Home
{
    public class CompanyViewModel : ViewModelBase
    {
        private readonly ICompanyService _companyService;
        private readonly IFilesService _filesService;
        private readonly ICompanyContextService _companyContextService;

        /// <summary>
        /// Full list from the last load, kept so the sidebar can be rebuilt without the selected
        /// company when the selection changes.
        /// </summary>
        private List<CompanyDisplayModel> _allCompanies = [];

        public CompanyViewModel(ICompanyContextService companyContextService, ICompanyService companyService, IFilesService filesService)
        {
            Companies = new ObservableCollection<CompanyDisplayModel>();
            _companyContextService = companyContextService;
            _companyService = companyService;
            _filesService = filesService;

            // The delegate is kept in a field so that Deactivate can remove the same instance.
            // Each details change reloads the whole list.
            _companiesDetailsChangedHandler = (s, e) => { _ = LoadData(); };
            _companyContextService.CompaniesDetailsChanged += _companiesDetailsChangedHandler;

            // The first load starts on the thread pool, so the constructor returns before any data
            // arrives.
            _ = Task.Run(async () => await LoadData());
        }

        private readonly EventHandler<Guid?> _companiesDetailsChangedHandler;

        public void Deactivate()
        {
            _companyContextService.CompaniesDetailsChanged -= _companiesDetailsChangedHandler;
        }

        #region IsLoaded
        [ReactiveUI.Fody.Helpers.Reactive]
        public bool IsLoaded { get; set; }
        #endregion

        #region 1. Data Loading & Retrieval
        private async Task LoadData()
        {
            // Any exception in this method is reported below as an error notification, leaving IsLoaded false.
            try
            {
                // Reset before the service call so bound views see the reload. It goes back to
                // true only when the current company is found.
                await Dispatcher.UIThread.InvokeAsync(() => IsLoaded = false);

                long userId = ApplicationLocalDataProvider.LoginResult.User.Id;

                // We fetch data normally
                var companiesDto = await _companyService.GetAllCompaniesByUserIdAsync(userId);

                // Display models are built off the UI thread, and no picture is loaded yet.
                var allCompanies = new List<CompanyDisplayModel>(companiesDto.Select(c => new CompanyDisplayModel(c, _filesService)));
                var currentCompanyId = _companyContextService.GetCurrentCompanyId();

                // Swap back to UIThread to update the ObservableCollection
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    _allCompanies = allCompanies;
                    Companies = new ObservableCollection<CompanyDisplayModel>(allCompanies);

                    // Handle Initial Sidebar Selection
                    if (currentCompanyId.HasValue)
                    {
                        // Matches on the id in the company's data object. A company with no data
                        // object matches only when there is no current id, which the HasValue
                        // check above rules out.
                        SelectedCompany = Companies.FirstOrDefault(c =>
                            c.Dto is null ?
                            currentCompanyId is null :
                            (c.Dto is null ? Guid.Empty : c.Dto.Id) == currentCompanyId);

                        // Only leaves this UI lambda: IsLoaded stays false and Companies keeps
                        // every company, but the background picture loading below still runs.
                        if (SelectedCompany is null)
                            return;

                        // Adopt the currency of the selected company.
                        CompanyCurrency.Adopt(SelectedCompany?.Dto);

                        // Remove the selected company from the sidebar list
                        Companies.Remove(SelectedCompany!);
                        // The current company's picture is started first. The later loop skips any
                        // company whose picture is already set.
                        _ = SelectedCompany?.LoadProfilePictureAsync();

                        IsLoaded = true;
                    }
                });

                // Fire and forget profile pictures in the background
                _ = Task.Run(async () =>
                {
                    // Pictures load one at a time. Failures are absorbed inside
                    // LoadProfilePictureAsync, so one bad file does not stop the rest.
                    foreach (var company in allCompanies)
                        await company.LoadProfilePictureAsync();
                });
            }
            catch (Exception ex)
            {
                // Any exception is shown by its message only, with a null title.
                SystemNotificationService.Instance.Notify(null, ex.Message);
            }
        }
        #endregion

        #region 2. Reactive Properties
        [ReactiveUI.Fody.Helpers.Reactive]
        public ObservableCollection<CompanyDisplayModel> Companies { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        public CompanyDisplayModel SelectedCompany { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        public bool IsSelectionPopupOpen { get; set; }
        #endregion

        #region 3. Commands
        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public ReactiveUI.ReactiveCommand<CompanyDisplayModel, System.Reactive.Unit> SelectCompanyCommand
        {
            get
            {
                return ReactiveUI.ReactiveCommand.CreateFromTask(async (CompanyDisplayModel company) =>
                {
                    // Companies with no data object cannot be switched to.
                    if (company.Dto is null) return;

                    // Closes the selection popup before the confirmation dialog appears.
                    IsSelectionPopupOpen = false;

                    var confirmVM = new ConfirmationViewModel(
                        async () =>
                        {
                            _companyContextService.SetCurrentCompanyId(company.Dto.Id);
                            CompanyCurrency.Adopt(company.Dto);
                            SelectedCompany = company;
                            // Rebuilt from the full list, so the previously selected company
                            // returns to the sidebar.
                            Companies = new ObservableCollection<CompanyDisplayModel>(
                                _allCompanies.Where(c => c.Dto?.Id != company.Dto?.Id));
                            AppSettingsManager.Instance.Settings.DefaultCompanyId = SelectedCompany.Dto.Id;
                            await AppSettingsManager.Instance.SaveSettings();
                        },
                        LanguageLocalizer.Instance["AreYouSureYouWantToSwitchToThisCompany"],
                        default,
                        null,
                        () => Task.CompletedTask,
                        null
                    );

                    var lifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                    // Without a desktop lifetime no dialog is shown and the current company stays
                    // unchanged, though the popup is already closed.
                    if (lifetime == null) return;

                    var confirmWindow = new ConfirmationWindow { DataContext = confirmVM };
                    await confirmWindow.ShowDialog(lifetime.MainWindow!);
                });

            }
        }
        #endregion
    }

    /// <summary>
    /// Wraps one company's data object, with a name copied once at construction and a bitmap that
    /// is loaded on demand.
    /// </summary>
    public class CompanyDisplayModel : ReactiveUI.ReactiveObject
    {
        private readonly IFilesService _filesService;

        public CompanyDisplayModel(CompanyDto dto, IFilesService filesService)
        {
            Dto = dto;
            _filesService = filesService;
            Name = dto.Name;
        }

        /// <summary>
        /// Skips companies with no picture id. It also skips an existing picture unless isForceLoad
        /// is true.
        /// </summary>
        public async Task LoadProfilePictureAsync(bool isForceLoad = false)
        {
            if (Dto?.ProfilePictureId == null || (!isForceLoad && ProfilePicture != null))
                return;

            try
            {
                var file = await _filesService.GetFile(Dto.ProfilePictureId.Value);
                if (file?.Content != null)
                {
                    using var stream = file.Content.ToStream();

                    ProfilePicture = new Bitmap(stream);
                }
            }
            catch (Exception)
            {
                // Any failure clears the picture, so a failed forced reload also removes the
                // earlier image.
                ProfilePicture = null;
            }
        }

        #region Reactive Properties
        [ReactiveUI.Fody.Helpers.Reactive]
        public Bitmap? ProfilePicture { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        public string Name { get; set; }
        #endregion

        public CompanyDto Dto { get; set; }
    }
}
