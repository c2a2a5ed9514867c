/*
 * Plain user tab view; construction only loads its markup.
 */
using Avalonia.Controls;

namespace CytaVex.Modules.Settings.Views.Tabs.UserTabs;

public partial class UserView : UserControl
{
    public UserView() => InitializeComponent();
}
