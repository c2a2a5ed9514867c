/*
 * Avalonia Border subclass whose constructor loads its paired XAML markup through
 * InitializeComponent.
 */
using Avalonia;
using Avalonia.Controls;

namespace CytaVex.Modules.Home.Views;

public partial class ChangeIconWidget : Border
{
    public ChangeIconWidget()
    {
        InitializeComponent();
    }
}
