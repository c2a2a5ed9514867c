/*
 * Connects a supplier overview view model to modal dialogs. On activation the page registers
 * handlers on three view-model interactions, and each handler wraps the interaction input in a
 * dialog as its DataContext. The document and delete handlers show their dialog modally over the
 * main window and return its result as the interaction output. When the DataContext changes, the
 * page caches the view model and sets its title, and the document handler uses that cached
 * reference to reload documents.
 */
namespace cytaVex.apps.Module.Suppliers.Views
{
    using System;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Threading.Tasks;
    using System.Threading.Tasks;
    using cytaVex.apps.Module.Suppliers.ViewModels;
    using cytaVex.apps.Module.Suppliers.ViewModels.Overview;
    using cytaVex.apps.MVVM.Controls.ViewModels;
    using cytaVex.apps.MVVM.Controls.Views;
    using Avalonia.ReactiveUI;
    using ReactiveUI;

    public partial class SupplierOverviewPage : ReactiveUserControl<SupplierOverviewViewModel>
{
        /// <summary>
        /// Assigned only in OnDataContextChanged, where it becomes null if the DataContext is not a
        /// SupplierOverviewViewModel.
        /// </summary>
        private SupplierOverviewViewModel vm;

		public SupplierOverviewPage()
		{
			InitializeComponent();
            
            this.WhenActivated(disposables => { });

            // Handing each registration to d disposes it on deactivation, so handlers do not pile
            // up across activations.
            this.WhenActivated(d => d(ViewModel.ShowDialog.RegisterHandler(this.DoShowCreateDocuementDialogAsync)));
            this.WhenActivated(d => d(ViewModel.ShowCreateDialog.RegisterHandler(this.DoShowCreateDialogAsync)));
            this.WhenActivated(d => d(ViewModel.ShowDialogDelete.RegisterHandler(this.DoShowDeleteDialogAsync)));
        }
        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            vm = this.DataContext as SupplierOverviewViewModel;
            if (vm == null)
                return;
            // A null company name becomes an empty title rather than null.
            vm.Title = vm.Supplier.CompanyName ?? "";
        }

        private async Task DoShowCreateDocuementDialogAsync(IInteractionContext<AddDocumentViewModel, AddDocumentViewModel?> interaction)
        {
            try
            {
                var dialog = new AddDocumentPage
                {
                    DataContext = interaction.Input
                };

                // Without a classic desktop lifetime there is no main window to own the dialog, so
                // the handler returns without setting an output.
                if (Avalonia.Application.Current.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
                    return;

                var result = await dialog.ShowDialog<AddDocumentViewModel>(desktop.MainWindow);

                interaction.SetOutput(result);

                // This runs only after the dialog closes and the output is set.
                vm.GetAllDocumentsBySupplier();


            }
            catch (Exception)
            {

               
            }
            
        }
        private async Task DoShowCreateDialogAsync(IInteractionContext<AddSupplierViewModel, AddSupplierViewModel?> interaction)
        {
            var dialog = new AddSupplierPage
            {
                DataContext = interaction.Input
            };

            if (Avalonia.Application.Current.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop) return;
        }


        private async Task DoShowDeleteDialogAsync(IInteractionContext<DeleteWindowViewModel, DeleteWindowViewModel?> interaction)
        {
            var dialog = new DeleteWindow()
            {
                DataContext = interaction.Input
            };

            // The null-conditional also makes a null Application.Current take the early return.
            if (Avalonia.Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop) return;

            var result = await dialog.ShowDialog<DeleteWindowViewModel>(desktop.MainWindow);
            interaction.SetOutput(result);
        }

       
    }
}
