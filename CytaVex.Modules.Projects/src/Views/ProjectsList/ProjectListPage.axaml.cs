/*
 * Connects the page to three view-model interactions (create, edit and delete) and shows the
 * matching dialog for each. Create opens in-page sliding content through a shared service. Edit
 * and delete open modal windows owned by the desktop main window. Each handler passes the dialog's
 * result back to the caller as the interaction output, then reloads the list through the cached
 * view model.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Controls.ViewModels;
using cytaVex.apps.MVVM.Controls.Views;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.Modules.Projects.ViewModels.ProjectsList;
using ReactiveUI;

namespace cytaVex.Modules.Projects.Views.ProjectsList;

public partial class ProjectListPage : ReactiveUserControl<ProjectListViewModel>
{
    /// <summary>
    /// Set in OnDataContextChanged from DataContext; it is null when DataContext is not a
    /// ProjectListViewModel, and the handlers call LoadData on it.
    /// </summary>
    private ProjectListViewModel vm;

    public ProjectListPage()
    {
        InitializeComponent();

        this.WhenActivated(disposables => 
        {
        });

        this.WhenActivated(d =>
        {
            // Registrations go through d so they are disposed on deactivation, which stops
            // handlers from stacking up when the page is activated again.
            d(ViewModel.ShowDialog.RegisterHandler(DoShowCreateDialogAsync));
        });
        this.WhenActivated(d =>
        {
            d(ViewModel.ShowDialogEdit.RegisterHandler(DoShowEditDialogAsync));
        });
        this.WhenActivated(d =>
        {
            d(ViewModel.ShowDialogDelete.RegisterHandler(DoShowDeleteDialogAsync));
        });
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        vm = this.DataContext as ProjectListViewModel;
    }

    private async Task DoShowCreateDialogAsync(IInteractionContext<AddProjectViewModel, AddProjectViewModel> interaction)
    {
        try
        {
            // Both flags are passed as false; the awaited result becomes the interaction output.
            var returnValue = await SlidingContentService.Instance.OpenSlidingContentAsync<AddProjectViewModel>(interaction.Input, false, false);
            interaction.SetOutput(returnValue);
            // The list is reloaded only after the sliding content returns, so it picks up any
            // project that was added.
            vm.LoadData();
        }
        catch (Exception exception)
        {
            throw;
        }
    }

    private async Task DoShowEditDialogAsync(IInteractionContext<EditProjectViewModel, EditProjectViewModel> interaction)
    {
        try
        {
            var dialog = new EditProject();
            dialog.DataContext = interaction.Input;

            var classicDesktopStyleApp = Avalonia.Application.Current?.ApplicationLifetime as 
                Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            // Outside a classic desktop lifetime there is no main window to own the dialog, so the
            // handler returns without setting output or reloading.
            if (classicDesktopStyleApp is null) return;

            var returnValue = await dialog.ShowDialog<EditProjectViewModel>(classicDesktopStyleApp.MainWindow);
            interaction.SetOutput(returnValue);
            vm.LoadData();
        }
        catch (Exception exception)
        {
            throw;
        }
    }

    private async  Task DoShowDeleteDialogAsync(IInteractionContext<DeleteWindowViewModel, DeleteWindowViewModel> interaction)
    {
        var dialog = new DeleteWindow()
        {
            DataContext = interaction.Input,
        };

        
        var classicDesktopStyleApp = global::Avalonia.Application.Current?.ApplicationLifetime as 
                                     Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
        if (classicDesktopStyleApp is null) return;

        // ShowDialog is modal to the main window, and its result is whatever the delete window
        // closes with.
        var returnValue = await dialog.ShowDialog<DeleteWindowViewModel>(classicDesktopStyleApp.MainWindow);
        interaction.SetOutput(returnValue);
        vm.LoadData();
    }
}
