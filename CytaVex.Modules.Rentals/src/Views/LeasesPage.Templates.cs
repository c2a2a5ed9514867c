/*
 * Builds the leases page without markup. InitializeComponent passes the whole tree to Populate
 * with a null first argument and the page itself. The Build methods map the template and cell
 * names the page uses onto the create helpers. BuildRowDetails makes the read-only grid of a
 * lease's rents, shown only while the row's IsExpanded is true. The grid has four text columns
 * with localized headers, a status column whose chip takes its colours from keys through the
 * KeyToBrush application resource, and a narrow actions column.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals.Views;

/// <summary>
/// Joins the pieces of the code-built leases page: Populate builds the page, the other pieces its
/// item templates and cells; the row details, the lease's rents, are built here.
/// </summary>
public partial class LeasesPage
{
    private void InitializeComponent() => Populate(null, this);

    private static Control BuildStatusOptionItem() => CreateLabelText();

    private static Control BuildHorizonOptionItem() => CreateSecondLabelText();

    private static Control BuildDepositOutcomeItem() => CreateThirdLabelText();

    private static Control BuildPaymentMethodItem() => CreateLocalizedText(null);

    private static Control BuildNumberCell() => CreateNumberCell();

    private static Control BuildTenantCell() => CreateTenantCell();

    private static Control BuildPropertyCell() => CreatePropertyCell();

    private static Control BuildMonthlyRentCell() => CreateRentCell();

    private static Control BuildStatusCell() => BuildLeaseChips();

    private static Control BuildActionsCell() => BuildRowActions(null);

    /// <summary>The lease's rents, shown under its row while it is expanded: period, due date, amount, remainder, status, actions.</summary>
    private static Control BuildRowDetails()
    {
        var rents = new DataGrid { IsReadOnly = true };
        rents.Classes.Add("RowDetails");
        rents.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
        rents.Bind(DataGrid.ItemsSourceProperty, new Binding("Rents"));
        rents.Columns.Add(TextColumn("Period", "PeriodText"));
        rents.Columns.Add(TextColumn("DueDate", "DueDateText"));
        rents.Columns.Add(TextColumn("Amount", "AmountText"));
        rents.Columns.Add(TextColumn("RentRemaining", "RemainingText"));

        // The converter is looked up once for all rows. If the resource is missing or is not a
        // value converter, keyToBrush is null and the chip bindings apply no conversion to the
        // keys.
        var keyToBrush = Application.Current!.TryFindResource("KeyToBrush", out var converter) ? converter as IValueConverter : null;
        var status = new DataGridTemplateColumn { MinWidth = 210 };
        // The header binding relies on ProvideValue returning a binding for a fixed key, since a
        // plain string would make this cast throw.
        status.Bind(DataGridColumn.HeaderProperty, (IBinding)new LanguageLocalizeExtension("Status").ProvideValue(null!));
        status.CellTemplate = new FuncDataTemplate<LeaseRentRow>((_, _) =>
        {
            var chip = new Border();
            chip.Classes.Add("Chip");
            // Background and foreground each bind to a key string that the converter turns into a
            // brush, so one row's status chooses both colours.
            chip.Bind(Border.BackgroundProperty, new Binding("StatusBgKey") { Converter = keyToBrush });
            var text = new TextBlock();
            text.Bind(TextBlock.ForegroundProperty, new Binding("StatusFgKey") { Converter = keyToBrush });
            text.Bind(TextBlock.TextProperty, new Binding("StatusLabel"));
            chip.Child = text;
            var paidAt = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            paidAt.Classes.Add("RowMeta");
            // The paid date is hidden whenever PaidAtText is null or empty, leaving only the chip.
            paidAt.Bind(Visual.IsVisibleProperty, new Binding("PaidAtText") { Converter = StringConverters.IsNotNullOrEmpty });
            paidAt.Bind(TextBlock.TextProperty, new Binding("PaidAtText"));
            return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Children = { chip, paidAt } };
        });
        rents.Columns.Add(status);

        // A fixed 44-wide column holds the row actions, built with a null argument, and its cells
        // get the IsClickAbleElement and Flush style classes.
        var actions = new DataGridTemplateColumn { Width = new DataGridLength(44) };
        actions.CellStyleClasses.Add("IsClickAbleElement");
        actions.CellStyleClasses.Add("Flush");
        actions.CellTemplate = new FuncDataTemplate<LeaseRentRow>((_, _) => (Control)BuildLeaseRowActions(null));
        rents.Columns.Add(actions);
        return rents;
    }

    private static DataGridTextColumn TextColumn(string headerKey, string path)
    {
        // Every text column binds its cells to the given path and is at least 140 wide. Its header
        // is a binding, so it follows the current language.
        var column = new DataGridTextColumn { Binding = new Binding(path), MinWidth = 140 };
        column.Bind(DataGridColumn.HeaderProperty, (IBinding)new LanguageLocalizeExtension(headerKey).ProvideValue(null!));
        return column;
    }
}
