/*
 * Avalonia user control typed to AddEditCreditFileViewModel; the constructor loads its paired XAML
 * layout.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Financing.ViewModels;

namespace CytaVex.Modules.Financing.Views;

public partial class AddEditCreditFileView : ReactiveUserControl<AddEditCreditFileViewModel>
{
    public AddEditCreditFileView()
    {
        // Without this call the control shows no content.
        InitializeComponent();
    }
}
