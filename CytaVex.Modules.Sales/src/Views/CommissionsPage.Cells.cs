using Avalonia.Controls;
using Avalonia.Data;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Modules.Sales.ViewModels;

namespace CytaVex.Modules.Sales.Views;

/// <summary>
/// The cell builders <see cref="BuildCommissionsGrid"/> names, over the row templates of
/// <c>CellTemplates</c>, plus the row actions and the status option item.
/// </summary>
public partial class CommissionsPage
{
    private Control BuildPropertyCell() => CellTemplates.BuildPropertyLabel(this);

    private Control BuildSellerCell() => CellTemplates.BuildSeller(this);

    private Control BuildDateCell() => CellTemplates.BuildDates(this);

    private Control BuildStatusCell() => CellTemplates.BuildStatusChip(this);

    private Control BuildAmountCell() => CellTemplates.BuildAmount(this);

    private Control BuildStatusOptionItem() => CellTemplates.BuildLabel(this);

    /// <summary>
    /// Validate, mark paid and change seller, each shown only when the row allows it; the
    /// commands are the page's, the parameter is the row.
    /// </summary>
    private Control BuildActionsCell()
    {
        var actions = new StackPanel { Spacing = 0 };
        actions.Children.Add(CreateRowAction("UserTickedIcon", "CanValidate", "ValidateCommand", "CommissionValidate"));
        actions.Children.Add(CreateRowAction("CashierIcon", "CanMarkPaid", "MarkPaidCommand", "CommissionMarkPaid"));
        actions.Children.Add(CreateRowAction("UserTickedIcon", "CanChangeSeller", "OpenChangeSellerCommand", "CommissionChangeSeller"));
        return new RowActions { Actions = actions, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right };
    }

    private Control CreateRowAction(string iconKey, string visibilityPath, string commandPath, string textKey)
    {
        var action = new ToolbarAction();
        action.SetValue(ToolbarAction.IconProperty, Resource(iconKey));
        action.Bind(IsVisibleProperty, new Binding(visibilityPath));
        action.Bind(ToolbarAction.CommandProperty, new Binding("DataContext." + commandPath) { Source = this });
        action.Bind(ToolbarAction.CommandParameterProperty, new Binding());
        Localize(action, ToolbarAction.TextProperty, textKey);
        return action;
    }
}
