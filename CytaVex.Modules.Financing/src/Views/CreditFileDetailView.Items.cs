/*
 * Builds in code the item controls that a credit-file layout uses for its lists. A tranche item is
 * a plain view. A bank document comes from a compiled template, which gets a resource scope so its
 * static resource lookups can reach from this view up to the application. A plan row is a grid of
 * three two-way-bound inputs whose milestone picker takes its choices from the view, not the row,
 * so every row picks from the same list.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;

namespace CytaVex.Modules.Financing.Views;

/// <summary>
/// The item builders the code-built layout names: a tranche (<see cref="TrancheItemView"/>), a
/// plan row under input, and a bank document (<c>DocumentItemTemplate.Build</c>).
/// </summary>
public partial class CreditFileDetailView
{
    private Control BuildTrancheItem() => new TrancheItemView();

    /// <summary>
    /// The scope hands the template this view as the nearest parent, so resources it asks for are
    /// looked up from here.
    /// </summary>
    private Control BuildDocumentItem() => (Control)DocumentItemTemplate.Build(new ResourceScope(this));

    /// <summary>Label, amount and the milestone the tranche waits for.</summary>
    private Control BuildPlanRowItem()
    {
        // The label fills the remaining width, then come an 8-pixel gap, a 120-wide amount,
        // another gap and a 170-wide picker. The gaps are why the amount and picker sit in columns
        // 2 and 4.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,8,120,8,170") };
        Apply(grid, MarginProperty, StaticResource("GapTightY"));

        var label = new TextBox();
        label.Bind(TextBox.TextProperty, new Binding("Label") { Mode = BindingMode.TwoWay });
        Localize(label, TextBox.WatermarkProperty, "CreditPlanRowLabelHint");
        grid.Children.Add(label);

        var amount = new TextBox { Watermark = "0,00" };
        Grid.SetColumn(amount, 2);
        amount.Bind(TextBox.TextProperty, new Binding("AmountText") { Mode = BindingMode.TwoWay });
        grid.Children.Add(amount);

        var milestone = new EntityPicker { DisplayMemberPath = "Name" };
        Grid.SetColumn(milestone, 4);
        Localize(milestone, EntityPicker.WatermarkProperty, "TrancheMilestoneHint");
        // Source = this makes the path resolve against the view, so the choices come from the
        // view's data context while the selection below stays on the row item.
        milestone.Bind(EntityPicker.ItemsSourceProperty, new Binding("DataContext.Milestones") { Source = this });
        milestone.Bind(EntityPicker.SelectedItemProperty, new Binding("Milestone") { Mode = BindingMode.TwoWay });
        grid.Children.Add(milestone);
        return grid;
    }

    /// <summary>
    /// Answers any service request for a type it implements with itself and returns null otherwise.
    /// Its parent stack lists the owner first, then the running application when there is one.
    /// </summary>
    private sealed class ResourceScope(StyledElement owner) : IServiceProvider, IAvaloniaXamlIlParentStackProvider
    {
        public IEnumerable<object> Parents => Application.Current is { } app ? [owner, app] : [owner];
        public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
    }
}
