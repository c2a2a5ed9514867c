using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Clients.ViewModels;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class ClientOverviewPage : ReactiveUserControl<ClientOverviewViewModel>
{
    public ClientOverviewPage()
    {
        // Loads the paired XAML; without it the page shows nothing.
        InitializeComponent();
    }
}
