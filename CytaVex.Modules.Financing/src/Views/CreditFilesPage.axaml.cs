/*
 * Avalonia view typed to CreditFilesViewModel via ReactiveUserControl; its constructor loads the
 * paired XAML markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Financing.ViewModels;

namespace CytaVex.Modules.Financing.Views;

public partial class CreditFilesPage : ReactiveUserControl<CreditFilesViewModel>
{
    public CreditFilesPage()
    {
        InitializeComponent();
    }
}
