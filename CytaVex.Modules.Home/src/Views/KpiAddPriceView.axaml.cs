/*
 * Avalonia StackPanel subclass that builds its child layout from its paired XAML markup when
 * constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CytaVex.Modules.Home.Views;

public partial class KpiAddPriceView : StackPanel
{
    public KpiAddPriceView()
    {
        InitializeComponent();
    }
}
