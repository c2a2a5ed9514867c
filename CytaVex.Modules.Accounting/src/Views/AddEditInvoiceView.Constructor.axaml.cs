/*
 * A reactive Avalonia user control typed to AddEditInvoiceViewModel; its constructor only loads
 * the markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Attributes;
using CytaVex.Modules.Accounting.ViewModels;
namespace CytaVex.Modules.Accounting.Views
{
    [RennovoView(typeof(AddEditInvoiceViewModel))]
    public partial class AddEditInvoiceView : ReactiveUserControl<AddEditInvoiceViewModel>
    {
        public AddEditInvoiceView()
        {
            // Controls declared in the markup exist only after this call.
            InitializeComponent();
        }
    }
}
