/*
 * Builds the details area of a construction task in code rather than markup: a description, a row
 * of cost amounts followed by the task's orders, status notes, and two inline reason forms. Each
 * part shows or hides itself through a boolean binding on the data context the returned control
 * receives. Form buttons reach commands on the enclosing UserControl's data context, while sizes
 * and spacing come from resources found through StaticResource and labels come through Localize.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Chantier;
using CytaVex.Modules.Chantier.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Chantier.Views;

public partial class ConstructionTasksPage : ReactiveUserControl<ConstructionTasksViewModel>
{
    private Control BuildTaskDetails()
    {
        // Children stack in the order they are added, so reordering these steps reorders the
        // visible details.
        var root = new StackPanel
        {
            Margin = StaticResource<Thickness>("GapGroupXTightY"),
            Spacing = StaticResource<double>("GapTight"),
        };

        var description = new TextBlock { TextWrapping = TextWrapping.Wrap };
        description.Classes.Add("RowMeta");
        description[!Visual.IsVisibleProperty] = new Binding("HasDescription");
        description[!TextBlock.TextProperty] = new Binding("Description");
        root.Children.Add(description);

        var costs = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = StaticResource<double>("GapComfortable"),
        };
        costs[!Visual.IsVisibleProperty] = new Binding("HasCost");
        costs.Children.Add(BuildAmount("TaskCommitted", "CommittedText"));
        costs.Children.Add(BuildAmount("TaskInvoiced", "InvoicedText"));
        costs.Children.Add(BuildAmount("TaskPaid", "PaidText"));

        // The orders list sits inside the costs row, so when HasCost is false the orders are
        // hidden even if HasOrders is true.
        var orders = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildOrdersItemsPanel),
            ItemTemplate = new FuncDataTemplate<ConstructionOrderDto>((order, _) => BuildOrderItem()),
        };
        orders[!ItemsControl.ItemsSourceProperty] = new Binding("Orders");
        orders[!Visual.IsVisibleProperty] = new Binding("HasOrders");
        costs.Children.Add(orders);
        root.Children.Add(costs);

        root.Children.Add(BuildMeta("HasCancelReason", "CancelReasonText", "RedBrush"));
        root.Children.Add(BuildMeta("IsBlocked", "BlockedText", "GoldBrush"));
        // A null brush key skips the foreground binding, leaving whatever the Meta class gives.
        root.Children.Add(BuildMeta("IsForced", "ForcedText", null));

        // Buttons take grid columns 1 and 2 because column 0 is the star-sized input that fills
        // the remaining width.
        root.Children.Add(BuildInlineForm(
            "IsForcing",
            "ConstructionTaskForceReason",
            "ForceReasonInput",
            BuildFormButton(1, "ConfirmForceCommand", "Confirm", "HasLightHoverAndPressedBackground"),
            BuildFormButton(2, "DismissForceCommand", "Close")));

        root.Children.Add(BuildInlineForm(
            "IsCancelling",
            "ConstructionTaskCancelReason",
            "CancelReasonInput",
            BuildFormButton(1, "ConfirmCancelCommand", "Confirm", "HasLightHoverAndPressedBackground", "RedTextOnHoverAndPressed"),
            BuildFormButton(2, "DismissCancelCommand", "Close")));

        return root;
    }

    /// <summary>
    /// Produces one TextBlock with a localized label, a literal space and a semibold bound value;
    /// for example "TaskPaid" and "PaidText" show the localized label, a space, then the PaidText
    /// value.
    /// </summary>
    private TextBlock BuildAmount(string labelKey, string valuePath)
    {
        var amount = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        amount.Classes.Add("Micro");

        var label = new Run();
        Localize(label, Run.TextProperty, labelKey);
        amount.Inlines!.Add(label);
        amount.Inlines.Add(" ");

        var value = new Run { FontWeight = FontWeight.SemiBold };
        value[!Run.TextProperty] = new Binding(valuePath);
        amount.Inlines.Add(value);

        return amount;
    }

    private static TextBlock BuildMeta(string visiblePath, string textPath, string? brushKey)
    {
        var meta = new TextBlock { TextWrapping = TextWrapping.Wrap };
        meta.Classes.Add("Meta");
        meta[!Visual.IsVisibleProperty] = new Binding(visiblePath);
        if (brushKey != null)
            meta[!TextBlock.ForegroundProperty] = new DynamicResourceExtension(brushKey);
        meta[!TextBlock.TextProperty] = new Binding(textPath);
        return meta;
    }

    private Border BuildInlineForm(string visiblePath, string watermarkKey, string inputPath, Button confirm, Button dismiss)
    {
        var form = new Border
        {
            Padding = StaticResource<Thickness>("PaddingSnug"),
            CornerRadius = StaticResource<CornerRadius>("CornerRadiusControl"),
        };
        form.Classes.Add("InlineForm");
        form[!Visual.IsVisibleProperty] = new Binding(visiblePath);
        form[!Border.BackgroundProperty] = new DynamicResourceExtension("WhiteSmokeBrush");

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };

        var input = new TextBox();
        Grid.SetColumn(input, 0);
        Localize(input, TextBox.WatermarkProperty, watermarkKey);
        // Two-way mode writes typed text back to the inputPath property, where the bound commands
        // can read it.
        input[!TextBox.TextProperty] = new Binding(inputPath) { Mode = BindingMode.TwoWay };
        grid.Children.Add(input);

        grid.Children.Add(confirm);
        grid.Children.Add(dismiss);

        form.Child = grid;
        return form;
    }

    private Button BuildFormButton(int column, string commandName, string contentKey, params string[] classes)
    {
        var button = new Button
        {
            Margin = StaticResource<Thickness>("GapTightLeft"),
            Padding = StaticResource<Thickness>("PaddingSnug"),
            CornerRadius = StaticResource<CornerRadius>("CornerRadiusControl"),
        };
        Grid.SetColumn(button, column);
        button.Classes.AddRange(classes);
        // The path starts at the UserControl ancestor's DataContext, so the command is looked up
        // on the page's view model rather than on the details' own data context.
        button[!Button.CommandProperty] = new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        };
        // An empty binding passes the button's own data context as the parameter, telling the
        // shared command which item it acts on.
        button[!Button.CommandParameterProperty] = new Binding();
        Localize(button, ContentControl.ContentProperty, contentKey);
        return button;
    }

    /// <summary>
    /// Throws if the key is missing and T is a value type, since null cannot be unboxed; for a
    /// reference type it returns null.
    /// </summary>
    private T StaticResource<T>(string key) => (T)this.FindResource(key)!;

    private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // The extension is called without a service provider; a binding result is attached so the
        // text can update, and any other result is set once.
        var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }
}
