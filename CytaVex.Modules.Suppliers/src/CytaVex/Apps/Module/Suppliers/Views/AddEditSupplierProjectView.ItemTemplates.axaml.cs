/*
 * Builds, in code, the Avalonia templates this supplier-project view uses for its lists: a plain
 * name row, a four-column order row and a stacked items panel. The templates are static, so every
 * instance of the view shares them. Each template binds to properties of the item it renders. The
 * order row's button reaches back to the enclosing UserControl's DataContext for its command.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Suppliers.ViewModels;

namespace CytaVex.Apps.Module.Suppliers.Views;

public partial class AddEditSupplierProjectView : ReactiveUserControl<AddEditSupplierProjectViewModel>
{
    /// <summary>
    /// Accepts any item type and shows whatever its Name property yields.
    /// </summary>
    private static readonly FuncDataTemplate<object> NameItemTemplate = new((_, _) =>
        new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Name")
        });

    private static readonly FuncDataTemplate<object> OrderItemTemplate = new((_, _) =>
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
            [!Grid.ColumnSpacingProperty] = new DynamicResourceExtension("GapDefault"),
            [!Layoutable.MarginProperty] = new DynamicResourceExtension("GapTightY")
        };

        var openButton = new Button
        {
            Classes = { "EntityLink" },
            [!Button.CommandProperty] = new Binding("DataContext.OpenOrderCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            },
            [!Button.CommandParameterProperty] = new Binding(),
            Content = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Number")
            }
        };
        Grid.SetColumn(openButton, 0);
        grid.Children.Add(openButton);

        var allocationText = new TextBlock
        {
            Classes = { "Meta" },
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            [!TextBlock.TextProperty] = new Binding("AllocationText")
        };
        Grid.SetColumn(allocationText, 1);
        grid.Children.Add(allocationText);

        var statusText = new TextBlock
        {
            Classes = { "Meta" },
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding("StatusLabel")
        };
        Grid.SetColumn(statusText, 2);
        grid.Children.Add(statusText);

        var totalText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding("TotalText")
        };
        Grid.SetColumn(totalText, 3);
        grid.Children.Add(totalText);

        return grid;
    });

    /// <summary>
    /// Spacing is zero because the vertical gaps come from each row's GapTightY margin.
    /// </summary>
    private static readonly FuncTemplate<Panel?> OrdersItemsPanel = new(() =>
        new StackPanel
        {
            Spacing = 0
        });
}
