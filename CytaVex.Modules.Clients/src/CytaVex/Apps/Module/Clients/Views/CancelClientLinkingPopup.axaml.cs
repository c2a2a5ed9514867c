/*
 * Opens a window whose data context is a CancelClientLinkingViewModel built by the application
 * service provider, with the given entity passed as the only constructor argument.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Module.Clients.ViewModels;
using ReactiveUI;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class CancelClientLinkingPopup : ReactiveWindow<CancelClientLinkingViewModel>
{
    public CancelClientLinkingPopup(object entity)
    {
        InitializeComponent();
        this.WhenActivated(disposables => { });
        // The cast throws if CreateInstance returns anything other than this view model type.
        DataContext = (CancelClientLinkingViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(CancelClientLinkingViewModel), new object[] { entity });
    }
}
