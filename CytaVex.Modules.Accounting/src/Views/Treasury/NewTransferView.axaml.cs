/*
 * Code-behind of the transfer side panel, typed to NewTransferViewModel; the paired markup holds
 * the whole layout.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels.Treasury;

namespace CytaVex.Modules.Accounting.Views.Treasury;

/// <summary>The side panel of <see cref="NewTransferViewModel"/>.</summary>
public partial class NewTransferView : ReactiveUserControl<NewTransferViewModel>
{
    public NewTransferView()
    {
        InitializeComponent();
    }
}
