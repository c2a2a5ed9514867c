using Avalonia.ReactiveUI;
using CytaVex.Modules.Sales.ViewModels;

namespace CytaVex.Modules.Sales.Views;

/// <summary>The quote editor panel: client, proposed price, validity and notes.</summary>
public partial class AddEditQuoteView : ReactiveUserControl<AddEditQuoteViewModel>
{
    public AddEditQuoteView()
    {
        InitializeComponent();
    }
}
