/*
 * Code-behind for an Avalonia user control whose layout comes from XAML.
 */
using Avalonia.Controls;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class ClientMatchingView : UserControl
{
    public ClientMatchingView()
    {
        // Builds the XAML-defined content; named controls exist only after this.
        InitializeComponent();
    }
}
