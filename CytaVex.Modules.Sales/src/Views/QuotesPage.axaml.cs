/*
 * Avalonia view for quotes, typed to QuotesViewModel through ReactiveUI's user control base.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Sales.ViewModels;

namespace CytaVex.Modules.Sales.Views;

public partial class QuotesPage : ReactiveUserControl<QuotesViewModel>
{
    public QuotesPage()
    {
        // Builds the controls declared in the paired XAML markup.
        InitializeComponent();
    }
}
