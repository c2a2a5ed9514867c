/*
 * Code-behind for an Avalonia popup whose constructor loads its XAML-defined content.
 */
using Avalonia.Controls.Primitives;

namespace cytaVex.apps.Module.Clients.Views;

public partial class FilterClientPopup : Popup
{
    public FilterClientPopup()
    {
        this.InitializeComponent();
    }
}
