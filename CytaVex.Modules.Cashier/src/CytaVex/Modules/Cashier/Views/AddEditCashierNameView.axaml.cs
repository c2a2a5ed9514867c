/*
 * Code-behind for an Avalonia view that derives from Border and loads its markup on construction.
 */
using Avalonia.Controls;

namespace CytaVex.Modules.Cashier.Views;

public partial class AddEditCashierNameView : Border
{
    /// <summary>
    /// InitializeComponent builds the controls declared in the paired AXAML markup.
    /// </summary>
    public AddEditCashierNameView() => InitializeComponent();
}
