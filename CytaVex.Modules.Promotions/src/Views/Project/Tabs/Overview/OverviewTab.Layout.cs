/*
 * Builds the overview tab's visual tree in code, with InitializeComponent in place of markup, and
 * binds every value by path to the OverviewTabViewModel. Each section is a Card: a rounded border
 * with the AppCardBrush resource as background, hidden whenever its visibility path is false. The
 * counts card has no title and no such path, so it always shows. Row splits equal star columns
 * among its cells, Stat stacks a value over its label, and StatusCount turns a Stat into a button
 * that passes its status to OpenApartmentTabCommand.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Overview;

/// <summary>
/// The overview tab's tree, built in code as the project page is: the unit counts (each opens the
/// apartments tab on its status), purchase commitment, phase budgets, site analytics, after-sales
/// reserves and sales velocity of <see cref="OverviewTabViewModel"/>.
/// </summary>
public partial class OverviewTab : ReactiveUserControl<OverviewTabViewModel>
{
    /// <summary>
    /// Sections are added top to bottom in display order. The phase header gives the name one share
    /// and each of its four money columns 1.1 shares, and the money headers are right-aligned.
    /// </summary>
    private void InitializeComponent()
    {
        var panel = new StackPanel { Spacing = 12, Margin = new Thickness(0, 12, 0, 0) };

        var counts = new WrapPanel();
        counts.Children.Add(StatusCount("Appartments", "ProjectStatsModel.ApartmentCount", CytaVex.Projects.Status.All));
        counts.Children.Add(StatusCount("Available", "ProjectStatsModel.AvailableApartmentCount", CytaVex.Projects.Status.Available));
        counts.Children.Add(StatusCount("Booked", "ProjectStatsModel.ReserveApartmentCount", CytaVex.Projects.Status.Booked));
        counts.Children.Add(StatusCount("Sold", "ProjectStatsModel.SoldApartmentCount", CytaVex.Projects.Status.Sold));
        counts.Children.Add(Stat("Parkings", "ProjectStatsModel.ParkingCount"));
        counts.Children.Add(Stat("Locaux", "ProjectStatsModel.PremiseCount"));
        panel.Children.Add(Card(null, null, counts));

        panel.Children.Add(Card("Purchases", "HasCommitment", Row(
            Stat("PoCommittedAmount", "CommittedText"),
            Stat("PoInvoicedAmount", "InvoicedText"),
            Stat("PoRemainingAmount", "RemainingText"))));

        var phases = new StackPanel();
        var phaseHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,1.1*,1.1*,1.1*,1.1*") };
        var headerKeys = new[] { "PhaseName", "Budget", "Committed", "Invoiced", "Paid" };
        for (var i = 0; i < headerKeys.Length; i++)
        {
            var header = Localized(headerKeys[i], "Meta");
            if (i > 0) header.TextAlignment = Avalonia.Media.TextAlignment.Right;
            Grid.SetColumn(header, i);
            phaseHeader.Children.Add(header);
        }
        phases.Children.Add(phaseHeader);
        var phaseRows = new ItemsControl { ItemTemplate = new FuncDataTemplate<PhaseMoneyRow>((_, _) => BuildPhaseBudgetRow()) };
        phaseRows.Bind(ItemsControl.ItemsSourceProperty, new Binding("PhaseRows"));
        phases.Children.Add(phaseRows);
        var unallocated = Row(Localized("PhaseBudgetUnallocated", "Meta"), Value("PhaseUnallocatedText", "Meta"));
        unallocated.Bind(IsVisibleProperty, new Binding("HasPhaseUnallocated"));
        phases.Children.Add(unallocated);
        panel.Children.Add(Card("PhaseBudgetTitle", "HasPhases", phases));

        var analyticsButton = new Button { HorizontalAlignment = HorizontalAlignment.Left };
        analyticsButton.Content = Localized("SiteAnalytics", "Body");
        analyticsButton.Bind(Button.CommandProperty, new Binding("OpenAnalyticsCommand"));
        var analytics = new StackPanel { Spacing = 8 };
        analytics.Children.Add(Row(
            Stat("AnalyticsCost", "AnalyticsCostText"),
            Stat("AnalyticsRevenue", "AnalyticsRevenueText"),
            Stat("AnalyticsMargin", "AnalyticsMarginText"),
            Stat("AnalyticsMarginPercent", "AnalyticsMarginPercentText")));
        analytics.Children.Add(analyticsButton);
        panel.Children.Add(Card("SiteAnalytics", "HasAnalytics", analytics));

        panel.Children.Add(Card("Reserves", "HasSav", Row(
            Value("SavCountText", "BodyStrong"),
            Stat("Provisional", "SavProvisionalText"),
            Stat("Actual", "SavActualText"),
            Value("SavPartialText", "Meta"))));

        var velocity = new StackPanel { Spacing = 4 };
        velocity.Children.Add(Row(Value("VelocitySalesText", "Title"), Value("VelocityWindowText", "Meta")));
        velocity.Children.Add(Value("VelocityDelayText", "Body"));
        velocity.Children.Add(Value("VelocitySampleText", "Meta"));
        velocity.Children.Add(Value("VelocitySellOutText", "Meta"));
        velocity.Children.Add(Value("VelocityRemainingText", "Meta"));
        panel.Children.Add(Card("SalesVelocity", "HasVelocity", velocity));

        Content = panel;
    }

    private Control Card(string? titleKey, string? visiblePath, Control body)
    {
        var stack = new StackPanel { Spacing = 8 };
        if (titleKey != null) stack.Children.Add(Localized(titleKey, "BodyStrong"));
        stack.Children.Add(body);
        var card = new Border { Padding = new Thickness(12), CornerRadius = new CornerRadius(8), Child = stack };
        // The background is bound to an observable of the resource rather than read once, so it
        // follows changes to AppCardBrush.
        card.Bind(Border.BackgroundProperty, this.GetResourceObservable("AppCardBrush"));
        if (visiblePath != null) card.Bind(IsVisibleProperty, new Binding(visiblePath));
        return card;
    }

    private static Grid Row(params Control[] cells)
    {
        // Example: three cells give the definition "*,*,*", so each cell takes an equal third and
        // they are placed in columns 0, 1 and 2.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions(string.Join(",", Enumerable.Repeat("*", cells.Length))) };
        for (var i = 0; i < cells.Length; i++)
        {
            Grid.SetColumn(cells[i], i);
            grid.Children.Add(cells[i]);
        }
        return grid;
    }

    private static Control Stat(string labelKey, string valuePath)
    {
        var stack = new StackPanel { Margin = new Thickness(0, 0, 24, 0) };
        stack.Children.Add(Value(valuePath, "StatValue"));
        stack.Children.Add(Localized(labelKey, "Meta"));
        return stack;
    }

    /// <summary>A count that opens the apartments tab filtered on its status.</summary>
    private static Control StatusCount(string labelKey, string valuePath, CytaVex.Projects.Status status)
    {
        // CommandParameter is set directly rather than bound, so each count always passes its own
        // status.
        var button = new Button { Content = Stat(labelKey, valuePath), CommandParameter = status, Background = Avalonia.Media.Brushes.Transparent };
        button.Bind(Button.CommandProperty, new Binding("OpenApartmentTabCommand"));
        return button;
    }

    private static TextBlock Value(string path, string cssClass)
    {
        var text = new TextBlock { Classes = { cssClass }, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        text.Bind(TextBlock.TextProperty, new Binding(path));
        return text;
    }

    private static TextBlock Localized(string key, string cssClass)
    {
        var text = new TextBlock { Classes = { cssClass } };
        var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
        if (value is IBinding binding)
            text.Bind(TextBlock.TextProperty, binding);
        else
            text.Text = value as string;
        return text;
    }
}
