using Avalonia.Controls;

namespace CytaVex.Apps.Module.Clients.Views;

/// <summary>
/// The CSV client import window opened by the client list's "Import".
/// </summary>
public partial class ImportClientsWindow : Window
{
    public ImportClientsWindow()
    {
        InitializeComponent();
    }
}
