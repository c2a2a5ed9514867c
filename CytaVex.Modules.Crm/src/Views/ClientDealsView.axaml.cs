/*
 * Code-behind for an Avalonia user control whose layout comes from its XAML markup.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class ClientDealsView : UserControl
{
    public ClientDealsView()
    {
        // Loads the paired XAML, so child controls exist only after this call.
        InitializeComponent();
    }
}
