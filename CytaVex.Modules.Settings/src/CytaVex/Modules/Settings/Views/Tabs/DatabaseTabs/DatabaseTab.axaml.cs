/*
 * Code-behind for a settings tab whose layout comes from markup.
 */
using Avalonia.Controls;

namespace CytaVex.Modules.Settings.Views.Tabs.DatabaseTabs;

public partial class DatabaseTab : UserControl
{
    public DatabaseTab()
    {
        // Loads the paired markup, so controls exist only after this call.
        InitializeComponent();
    }
}
