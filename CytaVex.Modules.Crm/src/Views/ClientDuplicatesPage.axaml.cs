/*
 * Avalonia user control whose typed ViewModel property is a ClientDuplicatesViewModel, for
 * ReactiveUI bindings.
 */
using CytaVex.Apps.Module.Crm.ViewModels;
using Avalonia.ReactiveUI;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class ClientDuplicatesPage : ReactiveUserControl<ClientDuplicatesViewModel>
{
    public ClientDuplicatesPage()
    {
        // Loads the controls declared in the paired AXAML markup.
        InitializeComponent();
    }
}
