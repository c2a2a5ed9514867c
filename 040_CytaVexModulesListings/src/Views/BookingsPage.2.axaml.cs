using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class BookingsPage : ReactiveUserControl<BookingsViewModel>
{
    /// <summary>
    /// Builds the visual content from the .axaml whose x:Class names this type.
    /// </summary>
    private void InitializeComponent()
    {
        Avalonia.Markup.Xaml.XamlLoader.Load(this);
    }
}
