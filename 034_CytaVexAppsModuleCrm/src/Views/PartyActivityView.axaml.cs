using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Crm.Logic;
using CytaVex.Apps.Module.Crm.ViewModels;
using ReactiveUI;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class PartyActivityView : ReactiveUserControl<PartyActivityViewModel>
{
    /// <summary>
    /// Reactive base class supplies the ViewModel property so bindings can activate.
    /// </summary>
    public PartyActivityView()
    {
        // Loads the compiled XAML tree; named controls stay null until this runs.
        InitializeComponent();
    }
}
