/*
 * Builds the row shown for each searched supplier in code: a full-width button displaying the
 * item's company name, followed by a one-pixel separator. The row's command is looked up on the
 * element named AddCashierWindow, and the row's own data item is passed to it. The close handler
 * asks the page's view model to deselect the current supplier.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Cashier.ViewModels;
using ReactiveUI;
using System.Windows.Input;

namespace CytaVex.Modules.Cashier.Views;

public partial class AddCashierPage : ReactiveUserControl<AddCashierViewModel>
{
    void OnSearchedSupplierCloseClick(object? sender, RoutedEventArgs e)
    {
        // Without the page view model as data context there is no command to run, so the click is
        // ignored.
        if (DataContext is not AddCashierViewModel viewModel)
            return;

        // Runs only when the command exists and CanExecute allows it, with no parameter.
        if (viewModel.DeselectSelectedSupplierCommand is ICommand command && command.CanExecute(null))
            command.Execute(null);
    }

    Control BuildSearchedSupplierItem()
    {
        var panel = new StackPanel
        {
            Spacing = 0d
        };

        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 42d,
            Background = Brushes.Transparent
        };
        button.Classes.Add("NoPadding");
        button.Classes.Add("HasLightHoverAndPressedBackground");
        // ElementName makes the path resolve against the window's data context rather than the
        // row's data item.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SearchedSupplierClickCommand")
        {
            ElementName = "AddCashierWindow"
        });
        // An empty binding passes the row's own data context as the command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());
        // The handler is attached alongside the bound command, so the click also reaches
        // OnSearchedSupplierSelectClick.
        button.AddHandler(Button.ClickEvent, OnSearchedSupplierSelectClick, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        var companyName = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };
        companyName.Classes.Add("Body");
        // Applied only if the resource is found and is a Thickness; otherwise the default margin
        // stays.
        if (this.TryFindResource("GapGroupLeft", out var textMargin) && textMargin is Thickness textThickness)
            companyName.Margin = textThickness;
        companyName.Bind(TextBlock.TextProperty, new Binding("CompanyName"));
        button.Content = companyName;
        panel.Children.Add(button);

        var separator = new Border
        {
            Height = 1d,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // Binding to the resource observable updates the brush if the resource changes later.
        separator.Bind(Border.BackgroundProperty, separator.GetResourceObservable("DefaultSepartorBrush"));
        if (this.TryFindResource("GapTightX", out var separatorMargin) && separatorMargin is Thickness separatorThickness)
            separator.Margin = separatorThickness;
        panel.Children.Add(separator);

        return panel;
    }

    /// <summary>
    /// An empty panel, so the item renders nothing.
    /// </summary>
    static Control BuildEmptyItem()
    {
        return new StackPanel();
    }
}
