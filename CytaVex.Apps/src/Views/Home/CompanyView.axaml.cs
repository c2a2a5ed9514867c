/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace CytaVex.Apps.Views.Home;

public partial class CompanyView : UserControl
{
    public CompanyView()
    {
        // Builds the child controls from the paired markup file.
        InitializeComponent();
    }
}
