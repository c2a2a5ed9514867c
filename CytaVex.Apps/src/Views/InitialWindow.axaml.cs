/*
 * Avalonia window whose constructor just builds its layout from XAML.
 */
using Avalonia.Controls;

namespace CytaVex.Apps.Views;

public partial class InitialWindow : Window
{
    public InitialWindow()
    {
        // Without this call, the window's markup-defined controls are never created.
        InitializeComponent();
    }
}
