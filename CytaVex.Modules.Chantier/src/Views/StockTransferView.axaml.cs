/*
 * Avalonia reactive user control typed to StockTransferViewModel, whose layout comes from paired
 * markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

public partial class StockTransferView : ReactiveUserControl<StockTransferViewModel>
{
    public StockTransferView()
    {
        // Builds the controls declared in markup; they exist only after this call.
        InitializeComponent();
    }
}
