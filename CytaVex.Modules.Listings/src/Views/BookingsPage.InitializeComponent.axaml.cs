using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class BookingsPage : ReactiveUserControl<BookingsViewModel>
{
    /// <summary>
    /// Builds the visual content in code (Populate); the .axaml files hold its cell templates.
    /// </summary>
    private void InitializeComponent()
    {
        Populate(null, this);
    }
}
