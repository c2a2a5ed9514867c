/*
 * Builds in code a bank-details block: a vertical panel of two two-column rows, each cell a
 * localized label above a value bound to the data context, then a thin separator line. Spacing,
 * margins, corner radius and brush are bound to resources by key, so they follow whatever
 * resources each control can reach. The service provider is passed down to each label so it can be
 * localized.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Apps.Module.Suppliers.ViewModels.Overview;

namespace CytaVex.Apps.Module.Suppliers.Views.Overview;

public partial class SupplierOverviewTab : ReactiveUserControl<SupplierOverviewTabViewModel>
{
    private static StackPanel BuildBankDetailsTemplate(IServiceProvider serviceProvider)
    {
        var panel = new StackPanel();
        panel.Bind(StackPanel.SpacingProperty, panel.GetResourceObservable("GapTight"));

        // Each key serves twice: as the localization key for the label and as the binding path for
        // the value beneath it.
        panel.Children.Add(CreateBankDetailsRow(serviceProvider, "BankName", "AccountName"));
        panel.Children.Add(CreateBankDetailsRow(serviceProvider, "BankAddress", "AccountNumber"));

        // Half-unit height plus a background brush draws a hairline; the 16 right margin makes it
        // stop short of the right edge.
        var separator = new Border
        {
            Margin = new Thickness(4d, 4d, 16d, 4d),
            Height = 0.5d,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        separator.Bind(Border.CornerRadiusProperty, separator.GetResourceObservable("CornerRadiusControl"));
        separator.Bind(Border.BackgroundProperty, separator.GetResourceObservable("DefaultSepartorBrush"));
        panel.Children.Add(separator);

        return panel;
    }

    private static Grid CreateBankDetailsRow(IServiceProvider serviceProvider, string leftKey, string rightKey)
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*")
        };

        // Column 0 gets a right-side gap and column 1 a left-side gap, so the space falls between
        // the two cells.
        grid.Children.Add(CreateLabeledValue(serviceProvider, 0, "GapTightRight", leftKey));
        grid.Children.Add(CreateLabeledValue(serviceProvider, 1, "GapTightLeft", rightKey));

        return grid;
    }

    private static StackPanel CreateLabeledValue(IServiceProvider serviceProvider, int column, string marginKey, string key)
    {
        var panel = new StackPanel
        {
            Spacing = 0d
        };
        Grid.SetColumn(panel, column);
        panel.Bind(Layoutable.MarginProperty, panel.GetResourceObservable(marginKey));

        var label = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Left
        };
        SetLocalizedText(label, key, serviceProvider);
        label.Classes.Add("BodyStrong");
        panel.Children.Add(label);

        var value = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // The binding path is resolved against the inherited data context, e.g. key
        // "AccountNumber" reads that property.
        value.Bind(TextBlock.TextProperty, new Binding(key));
        value.Classes.Add("Body");
        panel.Children.Add(value);

        return panel;
    }

    private static void SetLocalizedText(TextBlock textBlock, string key, IServiceProvider serviceProvider)
    {
        var localized = new LanguageLocalizeExtension(key).ProvideValue(serviceProvider);
        // A binding result keeps the label updating with it; any other result is set once as fixed
        // text.
        if (localized is IBinding binding)
        {
            textBlock.Bind(TextBlock.TextProperty, binding);
        }
        else
        {
            // A null result leaves the label text null.
            textBlock.Text = localized?.ToString();
        }
    }
}
