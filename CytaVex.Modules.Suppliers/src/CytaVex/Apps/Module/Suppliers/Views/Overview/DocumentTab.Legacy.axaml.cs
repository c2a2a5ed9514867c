/*
 * Code-behind for a tab listing a supplier's documents, where each row's buttons carry a File as
 * their DataContext. Delete and edit clicks pass that File to a modal window shown over the
 * desktop main window. Once that window closes, they ask the cached SupplierOverviewViewModel to
 * reload the supplier's documents. The view click hands the File's Url to the operating system as
 * a local path.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using System;
using Avalonia.Interactivity;
using ReactiveUI;
using System.Diagnostics;
using Avalonia.Threading;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using cytaVex.Files;
using cytaVex.apps.Module.Suppliers.ViewModels;
using cytaVex.apps.Module.Suppliers.ViewModels.Overview;

namespace cytaVex.apps.Module.Suppliers.Views.Overview
{
    public partial class DocumentTab : ReactiveUserControl<SupplierOverviewViewModel>
    {
        private SupplierOverviewViewModel vm;
        public DocumentTab()
        {
            InitializeComponent();
            
            this.WhenActivated(disposables => { });
            // The view model is cached here and read again in OnDataContextChanged, so the dialog
            // handlers use whichever SupplierOverviewViewModel is bound when they finish.
            vm = this.DataContext as SupplierOverviewViewModel;
        }


        protected override void OnDataContextChanged(EventArgs e)
        {
           base.OnDataContextChanged(e);
             vm = this.DataContext as SupplierOverviewViewModel;
        }

        private void DeleteDocuments_Click(object? sender, RoutedEventArgs e)
        {
            // The clicked button inherits its row's DataContext, which is how the handler finds
            // the File to delete.
            File detail = (sender as Button).DataContext as File;
            DoShowDeleteDocumentsDialogAsync(detail);
        }

        private void EditDocuments_Click(object? sender, RoutedEventArgs e)
        {
            File detail = (sender as Button).DataContext as File;
            DoShowEditDocumentsDialogAsync(detail);
        }

        private async Task DoShowDeleteDocumentsDialogAsync(File detail)
        {
            var window = new DeleteDocumentFile(detail);
            var mainWindow = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            // Outside a classic desktop lifetime there is no main window to own the dialog, so
            // nothing is shown and the list is not reloaded.
            if (mainWindow == null) return;

            // Await the result if the dialog provides one
            var result = await window.ShowDialog<DeleteDocumentsViewModel?>(mainWindow.MainWindow);
            // The dialog result is ignored, and the documents are fetched again after any close,
            // including a cancel.
            vm.GetAllDocumentsBySupplier();
        }

        private async Task DoShowCreateDialogAsync(IInteractionContext<AddDocumentViewModel, AddDocumentViewModel> interaction)
        {
            var window = new AddSupplierPage();
            window.DataContext = interaction.Input;
            var mainWindow = Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            if (mainWindow == null) return;

        }

        private async Task DoShowEditDocumentsDialogAsync(File detail)
        {
            var window = new EditDocumentPage(detail);
            var mainWindow = Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            if (mainWindow == null) return;

            // Await the result if the dialog provides one
            var result = await window.ShowDialog<EditDocumentViewModel?>(mainWindow.MainWindow);
            // As with delete, the list is refreshed after the edit window closes, whatever it
            // returned.
            vm.GetAllDocumentsBySupplier();

        }

        private void ViewButton_Click(object? sender, RoutedEventArgs e)
        {
            if (sender is not Button button) return;
            if (button.DataContext is not File file) return;
            OpenDocument(file.Url);
        }
        public void OpenDocument(string filePath)
        {
        // A missing path is ignored silently; shell execution lets the operating system open the
        // file with its associated application.
        if (System.IO.File.Exists(filePath))
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true
            });
        }
    }
    }
}
