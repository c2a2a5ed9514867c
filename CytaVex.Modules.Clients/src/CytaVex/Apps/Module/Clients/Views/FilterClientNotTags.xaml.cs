/*
 * Avalonia user control whose constructor builds its content by loading the paired XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class FilterClientNotTags : UserControl
{
    #region Ctor

    public FilterClientNotTags()
    {
        InitializeComponent();
    }

    #endregion
}
