/*
 * Lists the companies of the logged-in user and lets the user add, edit or delete one. Add and
 * edit open an AddEditCompanyViewModel in a sliding panel, and they reload the list only when the
 * panel returns a non-null result. Delete first shows a modal confirmation window, and the
 * deletion itself sits in the callback given to that window's view model. All three commands share
 * one semaphore, so a command fired while another still holds it returns at once. Each path that
 * changes data ends in LoadData, which replaces the Companies collection and recomputes whether
 * deletion is allowed.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Company;
using CytaVex.Company.Services;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using System;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;

public class CompaniesManagerTabViewModel : LazyLoadedViewModelBase
{
    private readonly ICompanyService _companyService;
    private readonly ICompanyContextService _companyContextService;
    /// <summary>
    /// The add, edit and delete commands share this lock with a count of one. The holder keeps it
    /// until its panel or dialog has closed, and releases it in a finally block.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);

    public CompaniesManagerTabViewModel(ICompanyService companyService, ICompanyContextService companyContextService)
    {
        _companyService = companyService;
        _companyContextService = companyContextService;
        Companies = [];
        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        await LoadData();
    }

    [Reactive]
    public ObservableCollection<CompanyDto> Companies { get; set; }

    [Reactive]
    public bool IsDeleteNotAvailable { get; set; }

    private async Task LoadData()
    {
        // Brackets the fetch with Loaded(false) and Loaded(true). The list is then swapped for a
        // new collection rather than edited in place, so bindings see the new instance through the
        // [Reactive] setter.
        Loaded(false);

        var companies = await _companyService.GetAllCompaniesByUserIdAsync(ApplicationLocalDataProvider.LoginResult.User.Id);
        Companies = new ObservableCollection<CompanyDto>(companies);

        // Deletion is blocked when there is at most one company. For example, 1 company gives true
        // and 2 give false.
        IsDeleteNotAvailable = (Companies.Count <= 1);

        Loaded(true);
    }

    public ReactiveCommand<Unit, Unit> AddCompanyCommand =>
        ReactiveCommand.CreateFromTask(async () =>
        {
            // Prevent opening/loading the same tab twice when the command is fired rapidly.
            if (!await _navigationLock.WaitAsync(0))
                return;

            try
            {
                // WaitAsync(0) above never waits: if another command holds the lock it returns
                // false at once and the command ends. A null result from the panel leaves the list
                // as it is.
                var result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditCompanyViewModel>(
                    (AddEditCompanyViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditCompanyViewModel)));

                if (result is null)
                    return;

                await LoadData();
            }
            finally
            {
                _navigationLock.Release();
            }
        });

    public ReactiveCommand<CompanyDto, Unit> EditCompanyCommand =>
        ReactiveCommand.CreateFromTask(async (CompanyDto selectedCompany) =>
        {
            // Prevent opening/loading the same tab twice when the command is fired rapidly.
            if (!await _navigationLock.WaitAsync(0))
                return;

            try
            {
                // The selected company is passed to the new view model as a constructor argument.
                // Apart from that, this command follows the same lock and reload path as add.
                var result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditCompanyViewModel>(
                    (AddEditCompanyViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditCompanyViewModel), selectedCompany));

                if (result is null)
                    return;

                await LoadData();
            }
            finally
            {
                _navigationLock.Release();
            }
        });

    public ReactiveCommand<CompanyDto, Unit> DeleteCompanyCommand =>
        ReactiveCommand.CreateFromTask(async (CompanyDto selectedCompany) =>
        {
            // Prevent opening/loading the same tab twice when the command is fired rapidly.
            if (!await _navigationLock.WaitAsync(0))
                return;

            try
            {
                // The callback deletes, reloads and then raises NotifyCompaniesDetailsChanged, in
                // that order, so listeners run after Companies already holds the new list.
                var confirmationWindow = new ConfirmationWindow
                {
                    DataContext = new ConfirmationViewModel(async () =>
                    {
                        Loaded(false);
                        await DeleteCompany(selectedCompany);

                        await LoadData();
                        _companyContextService.NotifyCompaniesDetailsChanged();

                        Loaded(true);
                    },
                    LanguageLocalizer.Instance["AreYouSureYouWantToDelete"],
                    ConfirmationNature.Delete,
                    suppText: LanguageLocalizer.Instance["AreYouSureYouWantToDeleteTheCompany"])
                };

                // Without a classic desktop lifetime there is no main window to own the dialog, so
                // nothing is shown. The finally block still frees the lock.
                if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
                    return;

                // Awaiting the dialog keeps the lock held while it is open, so other commands
                // fired meanwhile are ignored.
                await confirmationWindow.ShowDialog<ConfirmationViewModel>(desktop.MainWindow);
            }
            finally
            {
                _navigationLock.Release();
            }
        });

    private async Task DeleteCompany(CompanyDto company)
    {
        // The company currently in context is never deleted. The request returns quietly, and the
        // reload that follows still lists it.
        if (_companyContextService.GetCurrentCompanyId() == company.Id)
            return;

        try
        {
            // Any exception from the delete is caught and dropped. The confirmation callback then
            // reloads and notifies either way.
            await _companyService.DeleteAsync(company.Id);
        }
        catch (Exception)
        {
        }
    }
}
