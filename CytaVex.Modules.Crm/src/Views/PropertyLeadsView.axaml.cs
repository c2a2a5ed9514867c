/*
 * Plain, untyped code-behind of the property leads view, which only loads its markup.
 */
using Avalonia.Controls;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class PropertyLeadsView : UserControl
{
    public PropertyLeadsView()
    {
        InitializeComponent();
    }
}
