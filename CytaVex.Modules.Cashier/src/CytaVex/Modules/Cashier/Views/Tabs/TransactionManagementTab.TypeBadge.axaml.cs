/*
 * Builds in code the badge that shows a transaction's type: a fixed-size rounded border holding a
 * centered, localized label bound to the data context's TransactionType. Three class bindings
 * compare that property with Income, Expense and Debt through the converter stored under the
 * resource key EqualityConverter. Styles attached to the badge pick its background and text
 * brushes from whichever class is set. The service provider passed to Build is what both markup
 * extensions resolve against.
 */
using Abp.AutoMapper;
using cytaVex.Cashiers;
using cytaVex.Cashiers.Dto;
using cytaVex.Cashiers.TransactionPartyGroups;
using cytaVex.Cashiers.TransactionPartys;
using cytaVex.Cashiers.Transactions;
using cytaVex.Cashiers.TransactionTypes;
using cytaVex.Core.App;
using cytaVex.Core.Application.Dto;
using System;
using System.Linq;
using System.Security.Authentication.ExtendedProtection;
using System.Reactive.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Controls.Primitives;
using Avalonia.Media.Immutable;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.States;

using System.Reactive.Linq;
using System.Reactive;
using cytaVex.apps.MVVM;
using cytaVex.apps.MVVM.Extensions;

using Avalonia.Interactivity;
using Avalonia.Media.Effects;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using Avalonia.Data.Converters;

using TransactionType = cytaVex.Cashiers.TransactionType;

namespace cytaVex.Modules.Cashier.Views.Tabs;

public partial class TransactionManagementTab : UserControl
{
    public TransactionManagementTab()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Each Build call creates a separate Border, label, bindings and styles.
    /// </summary>
    private static class TransactionTypeBadgeTemplate
    {
        public static Control Build(IServiceProvider serviceProvider)
        {
            var badge = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Width = 100,
                Height = 26,
                CornerRadius = new CornerRadius(12)
            };

            // Each class is on while the converter, given the bound TransactionType and this enum
            // value as parameter, returns true.
            badge.BindClass("IsIncome", CreateTypeBinding(serviceProvider, TransactionType.Income), null);
            badge.BindClass("IsExpense", CreateTypeBinding(serviceProvider, TransactionType.Expense), null);
            badge.BindClass("IsDebt", CreateTypeBinding(serviceProvider, TransactionType.Debt), null);

            // These styles go into the badge's own Styles collection, so they apply to this
            // Border. Foreground is set through the inherited TextElement property so the child
            // TextBlock picks it up.
            badge.Styles.Add(new Style(x => x.OfType<Border>().Class("IsIncome"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(Color.Parse("#FFECFDF5"))),
                    new Setter(TextElement.ForegroundProperty, new ImmutableSolidColorBrush(Color.Parse("#FF059669")))
                }
            });

            // Selectors.Or gives Expense and Debt one shared pair of brushes.
            badge.Styles.Add(new Style(x => Selectors.Or(
                x.OfType<Border>().Class("IsExpense"),
                x.OfType<Border>().Class("IsDebt")))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(Color.Parse("#FFFEF2F2"))),
                    new Setter(TextElement.ForegroundProperty, new ImmutableSolidColorBrush(Color.Parse("#FFDC2626")))
                }
            });

            var label = new TextBlock();
            badge.Child = label;

            label.FontSize = 13;
            label.FontWeight = FontWeight.SemiBold;
            label.Margin = new Thickness(0);

            // ProvideValue may return either a binding or a plain value. A binding keeps the text
            // following the data context, while any other result is set once as a string, and null
            // leaves Text null.
            var text = new LanguageLocalizeExtension(new Binding("TransactionType")).ProvideValue(serviceProvider);
            if (text is IBinding textBinding)
                label.Bind(TextBlock.TextProperty, textBinding);
            else
                label.Text = text?.ToString();

            label.VerticalAlignment = VerticalAlignment.Center;
            label.TextAlignment = TextAlignment.Center;
            label.HorizontalAlignment = HorizontalAlignment.Center;

            return badge;
        }

        /// <summary>
        /// Binds to the data context's TransactionType and passes the given enum value as
        /// ConverterParameter, so the three class bindings differ only in that parameter.
        /// </summary>
        private static Binding CreateTypeBinding(IServiceProvider serviceProvider, TransactionType type)
        {
            return new Binding("TransactionType")
            {
                Converter = new StaticResourceExtension("EqualityConverter").ProvideValue(serviceProvider) as IValueConverter,
                ConverterParameter = type
            };
        }
    }
}
