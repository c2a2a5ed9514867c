/*
 * Builds the controls that show single company-settings items in code rather than markup. Each
 * public builder returns a new control whose bindings resolve against the data context it
 * inherits, so a builder works for any item that exposes the named properties. The text inputs
 * share one helper, which localizes the watermark through the given service provider. The
 * bank-account builder lays four of these inputs out as a two-by-two grid.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;

namespace CytaVex.Modules.Settings.Views.Tabs.CompanySettingsTabs;

public partial class CompanySettingsTab : ReactiveUserControl<CompanySettingsTabViewModel>
{
    private static class ItemTemplates
    {
        public static object BuildNameItem(IServiceProvider serviceProvider)
        {
            var textBlock = new TextBlock();
            // The path resolves against the item's data context, and the name is shown as plain
            // text rather than as an input.
            textBlock.Bind(TextBlock.TextProperty, new Binding("Name"));
            return textBlock;
        }

        public static object BuildEmailItem(IServiceProvider serviceProvider)
        {
            var textBox = CreateBoundTextBox("EnterEmail", "Email", serviceProvider);
            // Stretch makes the box fill the item's width instead of sizing to its text.
            textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            return textBox;
        }

        public static object BuildPhoneNumberItem(IServiceProvider serviceProvider)
        {
            var textBox = CreateBoundTextBox("EnterPhoneNumber", "PhoneNumber", serviceProvider);
            textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            return textBox;
        }

        public static object BuildBankAccountItem(IServiceProvider serviceProvider)
        {
            // Two equal star columns and two auto-height rows make a two-by-two form.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                RowDefinitions = new RowDefinitions("Auto,Auto")
            };

            // Spacing is set only when the resource resolves to a double; any other result leaves
            // the grid's default spacing.
            if (new StaticResourceExtension("GapDefault").ProvideValue(serviceProvider) is double columnSpacing)
                grid.ColumnSpacing = columnSpacing;
            if (new StaticResourceExtension("GapTight").ProvideValue(serviceProvider) is double rowSpacing)
                grid.RowSpacing = rowSpacing;

            // The arguments are row then column, so bank name and bank address share the first row
            // and the account fields share the second.
            AddToGrid(grid, CreateBoundTextBox("BankName", "BankName", serviceProvider), 0, 0);
            AddToGrid(grid, CreateBoundTextBox("BankAddress", "BankAddress", serviceProvider), 0, 1);
            AddToGrid(grid, CreateBoundTextBox("AccountName", "AccountName", serviceProvider), 1, 0);
            AddToGrid(grid, CreateBoundTextBox("AccountNumber", "AccountNumber", serviceProvider), 1, 1);

            return grid;
        }

        private static void AddToGrid(Grid grid, Control control, int row, int column)
        {
            grid.Children.Add(control);
            Grid.SetRow(control, row);
            Grid.SetColumn(control, column);
        }

        private static TextBox CreateBoundTextBox(string watermarkKey, string bindingPath, IServiceProvider serviceProvider)
        {
            var textBox = new TextBox();

            var watermark = new LanguageLocalizeExtension(watermarkKey).ProvideValue(serviceProvider);
            // A binding result is bound so the watermark can follow it; any non-string value
            // leaves the watermark null.
            if (watermark is IBinding watermarkBinding)
                textBox.Bind(TextBox.WatermarkProperty, watermarkBinding);
            else
                textBox.Watermark = watermark as string;

            textBox.Bind(TextBox.TextProperty, new Binding(bindingPath));
            return textBox;
        }
    }
}
