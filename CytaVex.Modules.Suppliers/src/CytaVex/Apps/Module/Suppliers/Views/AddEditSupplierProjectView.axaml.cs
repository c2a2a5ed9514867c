/*
 * Code-behind for an Avalonia user control bound to AddEditSupplierProjectViewModel: it loads its
 * markup, then registers activation handling.
 */
using Avalonia.ReactiveUI;
using ReactiveUI;
using CytaVex.Apps.Module.Suppliers.ViewModels;

namespace CytaVex.Apps.Module.Suppliers.Views
{
    public partial class AddEditSupplierProjectView : ReactiveUserControl<AddEditSupplierProjectViewModel>
    {
        public AddEditSupplierProjectView()
        {
            InitializeComponent();

            // ReactiveUI runs this block on each activation and disposes anything added to
            // disposables on deactivation.
            this.WhenActivated(disposables =>
            {
            });
        }
    }
}
