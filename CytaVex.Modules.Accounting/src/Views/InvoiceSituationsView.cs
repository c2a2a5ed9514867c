using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Modules.Accounting.Views;

/// <summary>
/// The sliding panel the invoice list opens on a purchase's situations
/// (<see cref="ViewModels.InvoiceSituationsViewModel"/>): the invoice's label, a close button and the
/// reconciliation body of the invoice's sheet.
/// </summary>
public class InvoiceSituationsView : UserControl
{
    public InvoiceSituationsView()
    {
        var title = new TextBlock { Classes = { "StatValue" }, VerticalAlignment = VerticalAlignment.Center };
        title.Bind(TextBlock.TextProperty, new Binding("Context.Label"));
        var close = new Button { Classes = { "PanelClose" }, Content = LanguageLocalizer.Instance["Close"] };
        close.Bind(Button.CommandProperty, new Binding("CloseCommand"));
        DockPanel.SetDock(close, Dock.Right);
        var header = new DockPanel { Margin = new Avalonia.Thickness(16, 8), Children = { close, title } };
        DockPanel.SetDock(header, Dock.Top);
        Content = new DockPanel { Children = { header, new InvoiceSituationsBody() } };
    }
}
