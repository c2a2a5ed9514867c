/*
 * Code-behind for a Border-derived Avalonia view built from markup.
 */
using Avalonia;
using Avalonia.Controls;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class AddEditTagView : Border
{
    public AddEditTagView()
    {
        // Loads the paired XAML into this border.
        InitializeComponent();
    }
}
