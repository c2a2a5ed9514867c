/*
 * Avalonia window code-behind whose constructor only loads the window's markup-defined content.
 */
using Avalonia.Controls;

namespace CytaVex.Apps.Views.Authorization;

public partial class ForcedPasswordChangeWindow : Window
{
    public ForcedPasswordChangeWindow()
    {
        InitializeComponent();
    }
}
