/*
 * Shows the project list and answers the view model's delete-confirmation request with a modal
 * confirmation window over the desktop main window. It hands the window's result back to the view
 * model, then reloads the list through the view model cached when the data context changed.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.ReactiveUI;

using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;

using ReactiveUI;

namespace CytaVex.Modules.Promotions.Views.ProjectsList;

public partial class ProjectListPage : ReactiveUserControl<ProjectListViewModel>
{
    private ProjectListViewModel vm;

    public ProjectListPage()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
        });

    ViewActivation.WhenActivatedWith(this, (vm, d) =>
        {
            d(vm.ShowDialogDelete.RegisterHandler(DoShowDeleteDialogAsync));
        });
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // The as cast leaves this null when the data context is not a ProjectListViewModel, and
        // the reload below uses this field.
        vm = DataContext as ProjectListViewModel;
    }

    private async Task DoShowDeleteDialogAsync(IInteractionContext<ConfirmationViewModel, ConfirmationViewModel> interaction)
    {
        var dialog = new ConfirmationWindow
        {
            DataContext = interaction.Input
        };

        // Outside a classic desktop lifetime there is no main window to own the dialog, so nothing
        // is shown.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
            return;

        var result = await dialog.ShowDialog<ConfirmationViewModel?>(lifetime.MainWindow!);
        interaction.SetOutput(result);

        // A null result goes on to the reload, the same as a confirmed one.
        if (result is not null && !result.IsConfirmed)
            return;

        // Rafraîchir la liste
        await vm.LoadData();
    }
}
