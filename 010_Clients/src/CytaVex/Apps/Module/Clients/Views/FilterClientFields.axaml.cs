using Avalonia.Controls;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class FilterClientFields : UserControl
{
    public FilterClientFields()
    {
        // Loads the XAML layout; named controls exist only after this call.
        InitializeComponent();
    }
}
