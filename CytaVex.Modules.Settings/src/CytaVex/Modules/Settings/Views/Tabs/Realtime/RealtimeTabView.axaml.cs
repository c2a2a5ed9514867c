/*
 * Avalonia user control that builds its whole layout from its paired XAML when constructed.
 */
using Avalonia.Controls;

namespace CytaVex.Modules.Settings.Views.Tabs.Realtime;

public partial class RealtimeTabView : UserControl
{
    public RealtimeTabView()
        => InitializeComponent(loadXaml: true);
}
