/*
 * Avalonia window that shows a view model built from the project id; the add-new button closes it
 * with its Tag set to "supplier", while the close button closes it with the Tag untouched.
 */
using System;
using Avalonia;
using Avalonia.ReactiveUI;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using ReactiveUI;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Suppliers;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Suppliers
{
    public partial class AddSupplier : ReactiveWindow<AddSupplierLinkViewModel>
    {
        private AddSupplierLinkViewModel vm;

        public AddSupplier(Guid projectId)
        {
            InitializeComponent();
            this.WhenActivated(disposables => { });
            DataContext = new AddSupplierLinkViewModel(projectId, null);
        }

        private void AddNewButtonClick(object sender, RoutedEventArgs e)
        {
            var view = ((Window)this.VisualRoot);
            // Set before Close so code reading the window's Tag after it closes sees "supplier".
            view.Tag = "supplier";
            view.Close();
        }

        private void MoveWindow(object sender, PointerPressedEventArgs e)
        {
            // Called from a pointer press so the user can drag the window.
            this.BeginMoveDrag(e);
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            ((Window)this.VisualRoot).Close();
        }
    }
}
