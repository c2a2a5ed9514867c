/*
 * Builds, in code, the controls for one invoice line: a two-row grid whose first row holds a gap
 * warning icon, description, quantity, unit price, VAT rate picker, amount and delete button, and
 * whose second row holds an account picker. Line fields bind to the row's own DataContext. Rate
 * and account lists, the delete command and the account hint bind through the nearest ancestor
 * UserControl's DataContext via ViewModelBinding. Resource and Localize resolve markup extensions
 * against the given service provider, and ApplyValue binds or sets whatever they return.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Modules.Accounting.ViewModels;
using Path = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Modules.Accounting.Views;

public partial class AddEditInvoiceView : ReactiveUserControl<AddEditInvoiceViewModel>
{
    private partial class LineRowTemplate
    {
        public static object Build(IServiceProvider serviceProvider)
        {
            // Content sits in columns 0, 1, 3, 5, 7, 9 and 11; the even columns from 2 to 10 are
            // 8-pixel spacers between fields.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("16,*,8,90,8,120,8,80,8,128,8,Auto"),
                RowDefinitions = new RowDefinitions("Auto,Auto")
            };
            ApplyValue(grid, Layoutable.MarginProperty, Resource(serviceProvider, "GapTightBottom"));

            var gapIcon = new Viewbox
            {
                Height = 12,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            Grid.SetColumn(gapIcon, 0);
            // The warning icon shows only while the row's HasGap is true.
            gapIcon.Bind(Visual.IsVisibleProperty, new Binding("HasGap"));
            ApplyValue(gapIcon, ToolTip.TipProperty, Localize(serviceProvider, "AiDocLineGap"));
            var gapPath = new Path { Stretch = Stretch.Uniform };
            ApplyValue(gapPath, Path.DataProperty, Resource(serviceProvider, "AlertIcon"));
            // GetResourceObservable keeps the fill following the brush if the resource changes
            // later, unlike a one-time lookup.
            gapPath.Bind(Shape.FillProperty, gapPath.GetResourceObservable("GoldBrush"));
            gapIcon.Child = gapPath;
            grid.Children.Add(gapIcon);

            var description = new TextBox();
            Grid.SetColumn(description, 1);
            ApplyValue(description, TextBox.WatermarkProperty, Localize(serviceProvider, "Description"));
            description.Bind(TextBox.TextProperty, new Binding("Description") { Mode = BindingMode.TwoWay });
            grid.Children.Add(description);

            // Minimum 0 keeps quantities non-negative, and N0 shows them without decimals. The
            // culture's NumberFormat is read once here, so rows already built keep it if the
            // culture changes afterwards.
            var quantity = new NumericUpDown
            {
                Minimum = 0m,
                ShowButtonSpinner = false,
                FormatString = "N0",
                NumberFormat = LanguageLocalizer.Instance.Culture.NumberFormat
            };
            Grid.SetColumn(quantity, 3);
            quantity.Bind(NumericUpDown.ValueProperty, new Binding("Quantity") { Mode = BindingMode.TwoWay });
            grid.Children.Add(quantity);

            // N2 always shows two decimals, so 1234.5 appears as 1,234.50 under a culture using
            // commas for grouping.
            var unitPrice = new NumericUpDown
            {
                Minimum = 0m,
                ShowButtonSpinner = false,
                FormatString = "N2",
                NumberFormat = LanguageLocalizer.Instance.Culture.NumberFormat
            };
            Grid.SetColumn(unitPrice, 5);
            unitPrice.Bind(NumericUpDown.ValueProperty, new Binding("UnitPrice") { Mode = BindingMode.TwoWay });
            grid.Children.Add(unitPrice);

            var vatRate = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
            Grid.SetColumn(vatRate, 7);
            // The rate list comes from the view model, so every row shares it, while the chosen
            // rate is written back to the row's VatRate.
            vatRate.Bind(ItemsControl.ItemsSourceProperty, ViewModelBinding("Rates"));
            vatRate.Bind(ComboBox.SelectedItemProperty, new Binding("VatRate") { Mode = BindingMode.TwoWay });
            grid.Children.Add(vatRate);

            var amount = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Right,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(amount, 9);
            // Amount is display-only, a one-way binding to text the row computes.
            amount.Bind(TextBlock.TextProperty, new Binding("AmountText"));
            grid.Children.Add(amount);

            var delete = new Button();
            Grid.SetColumn(delete, 11);
            delete.Classes.Add("Ghost");
            ApplyValue(delete, Button.PaddingProperty, Resource(serviceProvider, "PaddingTight"));
            ApplyValue(delete, ToolTip.TipProperty, Localize(serviceProvider, "Delete"));
            delete.Bind(Button.CommandProperty, ViewModelBinding("RemoveLineCommand"));
            // An empty Binding passes the row's own DataContext, so RemoveLineCommand receives the
            // line to remove.
            delete.Bind(Button.CommandParameterProperty, new Binding());
            var deleteIcon = new Viewbox { Height = 12 };
            var deletePath = new Path { Stretch = Stretch.Uniform };
            ApplyValue(deletePath, Path.DataProperty, Resource(serviceProvider, "TrashBinIcon"));
            deletePath.Bind(Shape.FillProperty, deletePath.GetResourceObservable("RedBrush"));
            deleteIcon.Child = deletePath;
            delete.Content = deleteIcon;
            grid.Children.Add(delete);

            var account = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
            Grid.SetRow(account, 1);
            Grid.SetColumn(account, 1);
            // Starting at column 1 and spanning 7 columns covers description through VAT rate,
            // leaving the amount and delete columns empty in this row.
            Grid.SetColumnSpan(account, 7);
            ApplyValue(account, Layoutable.MarginProperty, Resource(serviceProvider, "GapTightTop"));
            // The account picker is hidden whenever the view model's HasLineAccounts is false.
            account.Bind(Visual.IsVisibleProperty, ViewModelBinding("HasLineAccounts"));
            account.Bind(ComboBox.PlaceholderTextProperty, ViewModelBinding("LineAccountHint"));
            account.Bind(ItemsControl.ItemsSourceProperty, ViewModelBinding("LineAccounts"));
            account.Bind(ComboBox.SelectedItemProperty, new Binding("Account") { Mode = BindingMode.TwoWay });
            // The template ignores the item and name-scope arguments and builds a fresh control
            // for each entry, so the entry's content must come from bindings inside that control.
            account.ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)BuildAccountItem(serviceProvider));
            grid.Children.Add(account);

            return grid;
        }

        /// <summary>
        /// The path is prefixed with DataContext and resolved on the nearest ancestor UserControl,
        /// so it yields no value until the row sits under one.
        /// </summary>
        private static Binding ViewModelBinding(string path)
        {
            return new Binding("DataContext." + path)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            };
        }

        private static object? Resource(IServiceProvider serviceProvider, string key)
        {
            return new StaticResourceExtension(key).ProvideValue(serviceProvider);
        }

        private static object? Localize(IServiceProvider serviceProvider, string key)
        {
            return new LanguageLocalizeExtension(key).ProvideValue(serviceProvider);
        }

        private static void ApplyValue(AvaloniaObject target, AvaloniaProperty property, object? value)
        {
            // An extension may hand back a binding rather than a final value, such as a localized
            // string that updates on language change; binding it keeps that live, while plain
            // values are set once.
            if (value is IBinding binding)
            {
                target.Bind(property, binding);
            }
            else
            {
                target.SetValue(property, value);
            }
        }
    }
}
