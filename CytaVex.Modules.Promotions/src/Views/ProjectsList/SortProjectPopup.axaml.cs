/*
 * A popup that loads its XAML layout when constructed and also acts as a ReactiveUI screen.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.LogicalTree;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Views.ProjectsList;

public partial class SortProjectPopup : Popup, IScreen 
{
    public SortProjectPopup()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Each read creates a fresh RoutingState, so no navigation stack carries over between reads.
    /// </summary>
    public RoutingState Router => new RoutingState();
}
