/*
 * Avalonia user control whose constructor only loads its layout from the paired markup.
 */
using Avalonia.Controls;

namespace cytaVex.apps.Views.Home;

public partial class SearchView : UserControl
{
    public SearchView()
    {
        // Builds the controls declared in the markup before anything else touches them.
        InitializeComponent();
    }
}
