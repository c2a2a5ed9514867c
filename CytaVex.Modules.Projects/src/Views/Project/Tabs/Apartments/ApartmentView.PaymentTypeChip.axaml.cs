/*
 * Builds, in code, the payment-type chip for an apartment row: a fixed-width grid holding a toggle
 * button whose content is a rounded chip with a coloured dot and a label, plus a popup listing the
 * available payment types. Colours come from Border class styles registered on the grid. The chip
 * and dot switch between those classes through bindings that compare the data context's
 * PaymentType with each enum value via the EqualityConverter resource. The toggle's IsChecked is
 * bound two-way to IsPaymentTypePopupOpen, and the popup's IsOpen is bound two-way to IsChecked,
 * so the view model, the button and the popup move together, all gated by IsEditing.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Enums;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;
using ReactiveUI;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Apartments;

public partial class ApartmentView : ReactiveUserControl<ApartmentViewModel>
{
    public ApartmentView()
    {
        this.WhenActivated(disposables =>
        {
        });
        AvaloniaXamlLoader.Load(this);
    }

    private partial class XamlClosure_3
    {
        /// <summary>
        /// Used both as the toggle's Name and as its key in the grid's name scope, so a lookup by
        /// name finds the same button.
        /// </summary>
        private const string PaymentTypeToggleButtonName = "ScheduleAppointmentPaymentTypeToggleButton";

        /// <summary>
        /// Returns the grid as the root; serviceProvider is captured by the local helpers and by
        /// the item panel and item template factories, so every resource resolves against the same
        /// provider.
        /// </summary>
        public static object Build_15(IServiceProvider serviceProvider)
        {
            // Resolves a static resource by key at the moment the tree is built, not later.
            object? Resource(string key) => new StaticResourceExtension(key).ProvideValue(serviceProvider);

            // Creates a new binding on each call so every class binding owns its own instance; for
            // example PaymentTypeIs(PaymentType.Credit) feeds the converter with Credit as
            // parameter and drives the IsCredit class.
            Binding PaymentTypeIs(PaymentType paymentType) => new Binding("PaymentType")
            {
                Converter = (IValueConverter?)Resource("EqualityConverter"),
                ConverterParameter = paymentType
            };

            // The selector matches any Border carrying the class, and because the styles sit on
            // the grid they reach both the chip and the dot below it.
            Style BorderClassStyle(string className, params Setter[] setters)
            {
                var style = new Style(x => x.OfType<Border>().Class(className));
                foreach (var setter in setters)
                {
                    style.Setters.Add(setter);
                }
                return style;
            }

            // A separate name scope per built grid keeps the toggle's name resolvable inside this
            // instance without clashing with other rows.
            var nameScope = new NameScope();
            var grid = new Grid
            {
                Width = 90,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            NameScope.SetNameScope(grid, nameScope);

            // Chip styles set the text foreground as well, through the inherited TextElement
            // property, so the label picks up the colour from the chip.
            grid.Styles.Add(BorderClassStyle("IsCash",
                new Setter(Border.BackgroundProperty, Resource("LightGreenBrush2")),
                new Setter(TextElement.ForegroundProperty, Resource("GreenBrush3"))));
            grid.Styles.Add(BorderClassStyle("IsCredit",
                new Setter(Border.BackgroundProperty, Resource("LightRedBrush")),
                new Setter(TextElement.ForegroundProperty, Resource("RedBrush3"))));
            grid.Styles.Add(BorderClassStyle("IsCheque",
                new Setter(Border.BackgroundProperty, Resource("BrownBackgroundBrush")),
                new Setter(TextElement.ForegroundProperty, Resource("BrownBrush"))));
            grid.Styles.Add(BorderClassStyle("IsTransfer",
                new Setter(Border.BackgroundProperty, Resource("GrayBackgroundBrush2")),
                new Setter(TextElement.ForegroundProperty, Resource("GrayBrush2"))));
            // The dot has no text, so its styles set only the background, matching the chip's
            // foreground colour.
            grid.Styles.Add(BorderClassStyle("IsCashForDot",
                new Setter(Border.BackgroundProperty, Resource("GreenBrush3"))));
            grid.Styles.Add(BorderClassStyle("IsCreditForDot",
                new Setter(Border.BackgroundProperty, Resource("RedBrush3"))));
            grid.Styles.Add(BorderClassStyle("IsChequeForDot",
                new Setter(Border.BackgroundProperty, Resource("BrownBrush"))));
            grid.Styles.Add(BorderClassStyle("IsTransferForDot",
                new Setter(Border.BackgroundProperty, Resource("GrayBrush2"))));

            var toggleButton = new ToggleButton
            {
                Name = PaymentTypeToggleButtonName
            };
            grid.Children.Add(toggleButton);
            nameScope.Register(PaymentTypeToggleButtonName, toggleButton);
            // Two-way, so opening or closing from the button updates IsPaymentTypePopupOpen and a
            // change in the view model moves the button.
            toggleButton.Bind(ToggleButton.IsCheckedProperty, new Binding("IsPaymentTypePopupOpen") { Mode = BindingMode.TwoWay });
            // While IsEditing is false the chip is shown but cannot be pressed to open the list.
            toggleButton.Bind(InputElement.IsEnabledProperty, new Binding("IsEditing"));
            toggleButton.Classes.Add("HasNoScale");
            toggleButton.Classes.Add("NoPadding");
            toggleButton.Background = new ImmutableSolidColorBrush(0x00FFFFFF);
            toggleButton.VerticalAlignment = VerticalAlignment.Center;
            toggleButton.Margin = new Thickness(3, 0, 3, 0);

            var chip = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Height = 26,
                CornerRadius = new CornerRadius(12)
            };
            toggleButton.Content = chip;
            // A class is present only while its binding yields true; if PaymentType matches none
            // of the four values the chip carries no colour class and keeps its default look.
            chip.BindClass("IsCash", PaymentTypeIs(PaymentType.Cash), null);
            chip.BindClass("IsCredit", PaymentTypeIs(PaymentType.Credit), null);
            chip.BindClass("IsCheque", PaymentTypeIs(PaymentType.Cheque), null);
            chip.BindClass("IsTransfer", PaymentTypeIs(PaymentType.Transfer), null);

            var chipContent = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(12, 0, 12, 0)
            };
            chip.Child = chipContent;

            // A corner radius far above half the 7-unit size rounds the small square into a dot.
            var dot = new Border
            {
                Height = 7,
                Width = 7,
                Opacity = 0.9,
                VerticalAlignment = VerticalAlignment.Center,
                CornerRadius = new CornerRadius(100),
                Margin = new Thickness(0, 0, 7, 0)
            };
            chipContent.Children.Add(dot);
            dot.BindClass("IsCashForDot", PaymentTypeIs(PaymentType.Cash), null);
            dot.BindClass("IsCreditForDot", PaymentTypeIs(PaymentType.Credit), null);
            dot.BindClass("IsChequeForDot", PaymentTypeIs(PaymentType.Cheque), null);
            dot.BindClass("IsTransferForDot", PaymentTypeIs(PaymentType.Transfer), null);

            var label = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                Margin = new Thickness(0)
            };
            chipContent.Children.Add(label);
            // The localize extension may hand back a binding or a plain value; a binding keeps the
            // label current when PaymentType changes, while a plain value is set once and anything
            // not a string leaves Text null.
            var localizedText = new LanguageLocalizeExtension(new Binding("PaymentType")).ProvideValue(serviceProvider);
            if (localizedText is IBinding textBinding)
            {
                label.Bind(TextBlock.TextProperty, textBinding);
            }
            else
            {
                label.Text = localizedText as string;
            }
            label.VerticalAlignment = VerticalAlignment.Center;
            label.TextAlignment = TextAlignment.Center;
            label.HorizontalAlignment = HorizontalAlignment.Center;

            // Light dismiss closes the popup on an outside click, which flows back through the
            // two-way IsChecked binding to the toggle and then to the view model.
            var popup = new Popup
            {
                Placement = PlacementMode.BottomEdgeAlignedLeft,
                IsLightDismissEnabled = true
            };
            grid.Children.Add(popup);
            popup.PlacementTarget = toggleButton;
            // Hides the popup when editing ends, even if the open state is still set.
            popup.Bind(Visual.IsVisibleProperty, new Binding("IsEditing"));
            popup.Bind(Popup.IsOpenProperty, new Binding("IsChecked") { Source = toggleButton, Mode = BindingMode.TwoWay });

            var popupBorder = new Border
            {
                Background = new ImmutableSolidColorBrush(Colors.White),
                CornerRadius = new CornerRadius(10),
                ClipToBounds = true
            };
            popup.Child = popupBorder;

            // Items come from PaymentTypes; the item template ignores its arguments, so each
            // item's look is whatever Build_17 returns, bound through its own data context.
            var paymentTypeList = new ItemsControl();
            popupBorder.Child = paymentTypeList;
            paymentTypeList.Bind(ItemsControl.ItemsSourceProperty, new Binding("PaymentTypes"));
            paymentTypeList.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel?)Build_16(serviceProvider));
            paymentTypeList.ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control?)Build_17(serviceProvider));

            // The caller receives the grid, which owns the toggle and popup and carries the name
            // scope and styles.
            return grid;
        }
    }
}
