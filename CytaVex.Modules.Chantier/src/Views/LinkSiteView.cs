/*
 * Avalonia view for LinkSiteViewModel; ReactiveUserControl supplies its typed ViewModel property,
 * and the constructor only builds the layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Splat;
using CytaVex.Apps.MVVM;
using Avalonia.ReactiveUI;
using CytaVex.Carriers;
using CytaVex.Modules.Chantier.ViewModels;
using ReactiveUI;
using System.Reactive.Disposables;

namespace CytaVex.Modules.Chantier.Views;

public partial class LinkSiteView : ReactiveUserControl<LinkSiteViewModel>
{
    public LinkSiteView()
    {
        // Builds the controls declared in the XAML layout; any code touching those controls must
        // come after this call.
        this.InitializeComponent();
    }
}
