/*
 * Builds the Avalonia controls for the cells of the commissions view, one fresh control tree per
 * call, with every value bound by property name so it resolves against whatever row object becomes
 * the cell's data context. The page argument is used only to look up shared resources, namely the
 * spacing value and the key-to-brush converter. When the page is null or a resource is missing,
 * the builders fall back to default spacing or an unconverted binding instead of failing.
 */
namespace CytaVex.Modules.Sales.Views
{
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Data;
    using global::Avalonia.Data.Converters;
    using global::Avalonia.Layout;
    using global::Avalonia.Media;
    using global::Avalonia.ReactiveUI;
    using global::CytaVex.Modules.Sales.ViewModels;

    public partial class CommissionsPage : ReactiveUserControl<CommissionsViewModel>
    {
        /// <summary>
        /// Each builder takes the page only as a resource source; several builders ignore it, and
        /// none attach the result to the page.
        /// </summary>
        private static class CellTemplates
        {
            public static Control BuildLabel(CommissionsPage page)
            {
                var textBlock = new TextBlock();
                textBlock.Bind(TextBlock.TextProperty, new Binding("Label"));
                return textBlock;
            }

            public static Control BuildPropertyLabel(CommissionsPage page)
            {
                var textBlock = new TextBlock();
                textBlock.Classes.Add("RowTitle");
                textBlock.Bind(TextBlock.TextProperty, new Binding("PropertyLabel"));
                return textBlock;
            }

            public static Control BuildSeller(CommissionsPage page)
            {
                var panel = new StackPanel();
                // The pattern match applies spacing only when the resource exists and is a double,
                // so a null page or a resource of another type leaves the default spacing.
                if (page?.FindResource("GapTight") is double gap)
                {
                    panel.Spacing = gap;
                }
                panel.VerticalAlignment = VerticalAlignment.Center;

                var sellerName = new TextBlock();
                panel.Children.Add(sellerName);
                sellerName.Bind(TextBlock.TextProperty, new Binding("SellerName"));

                var changeReason = new TextBlock();
                panel.Children.Add(changeReason);
                changeReason.Classes.Add("RowMeta");
                changeReason.TextWrapping = TextWrapping.Wrap;
                // The reason line shows only when the row reports a reason, and the same text is
                // repeated in the tooltip.
                changeReason.Bind(Visual.IsVisibleProperty, new Binding("HasSellerChangeReason"));
                changeReason.Bind(ToolTip.TipProperty, new Binding("SellerChangeReason"));
                changeReason.Bind(TextBlock.TextProperty, new Binding("SellerChangeReason"));

                return panel;
            }

            public static Control BuildDates(CommissionsPage page)
            {
                // Each date line has its own visibility flag, so a row shows either, both or
                // neither.
                var panel = new Panel();

                var validatedAt = new TextBlock();
                panel.Children.Add(validatedAt);
                validatedAt.Classes.Add("RowMeta");
                validatedAt.Bind(Visual.IsVisibleProperty, new Binding("HasValidatedAt"));
                validatedAt.Bind(TextBlock.TextProperty, new Binding("ValidatedAtText"));

                var paidAt = new TextBlock();
                panel.Children.Add(paidAt);
                paidAt.Classes.Add("RowMeta");
                paidAt.Bind(Visual.IsVisibleProperty, new Binding("HasPaidAt"));
                paidAt.Bind(TextBlock.TextProperty, new Binding("PaidAtText"));

                return panel;
            }

            public static Control BuildStatusChip(CommissionsPage page)
            {
                var chip = new Border();
                chip.Classes.Add("Chip");
                chip.HorizontalAlignment = HorizontalAlignment.Left;
                // The row supplies a resource key rather than a brush, and the converter maps that
                // key to a brush; if the lookup fails, the binding has no converter.
                chip.Bind(Border.BackgroundProperty, new Binding("AccentBgKey")
                {
                    Converter = page?.FindResource("KeyToBrush") as IValueConverter
                });

                var label = new TextBlock();
                chip.Child = label;
                // The text colour goes through the same key-to-brush lookup, with its own key.
                label.Bind(TextBlock.ForegroundProperty, new Binding("AccentFgKey")
                {
                    Converter = page?.FindResource("KeyToBrush") as IValueConverter
                });
                label.Bind(TextBlock.TextProperty, new Binding("StatusLabel"));

                return chip;
            }

            public static Control BuildAmount(CommissionsPage page)
            {
                var textBlock = new TextBlock();
                textBlock.Classes.Add("BodyStrong");
                textBlock.Bind(TextBlock.TextProperty, new Binding("AmountText"));
                return textBlock;
            }
        }
    }
}
