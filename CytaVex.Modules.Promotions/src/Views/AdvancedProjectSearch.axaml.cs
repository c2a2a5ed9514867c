/*
 * Defines an Avalonia view typed to AdvancedProjectSearchViewModel, and its constructor only loads
 * the view's markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels;
using ReactiveUI;
using System.Reactive.Linq;

namespace CytaVex.Modules.Promotions.Views;

public partial class AdvancedProjectSearch : ReactiveUserControl<AdvancedProjectSearchViewModel>
{
    public AdvancedProjectSearch()
    {
        // Builds the controls from the paired axaml layout.
        InitializeComponent();
    }
}
