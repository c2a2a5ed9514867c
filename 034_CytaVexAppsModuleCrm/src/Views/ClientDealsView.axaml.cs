using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CytaVex.Apps.Module.Crm.Views;

public class ClientDealsView : UserControl
{
    public ClientDealsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false skips loading the markup; the constructor always loads it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
