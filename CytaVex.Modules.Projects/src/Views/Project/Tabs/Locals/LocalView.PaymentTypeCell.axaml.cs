/*
 * Builds, in code, a 90-wide payment-type cell. The cell is a transparent toggle button holding a
 * rounded pill with a colored dot and localized payment-type text, and a light-dismiss popup that
 * lists payment types. The pill and the dot take their colors from style classes, switched on by
 * bindings that compare the data context's PaymentType against each enum value through the
 * EqualityConverter resource. Two-way bindings chain IsPaymentTypePopupOpen to the button's
 * IsChecked and that to the popup's IsOpen, so the flag, the button and the popup move together.
 * IsEditing enables the button and shows the popup.
 */
using System;
using System.Linq;
using Abp.Extensions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Enums;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Locals;
using ReactiveUI;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Locals;

public partial class LocalView : ReactiveUserControl<LocalViewModel>
{
    private Grid BuildPaymentTypeCell(IServiceProvider serviceProvider)
    {
        // Makes a style for Borders carrying className, with brushes looked up once, at build
        // time, from this control's resources; a null foregroundKey adds only the background, as
        // the dot styles need.
        Style BorderStyle(string className, string backgroundKey, string? foregroundKey)
        {
            var style = new Style(x => x.OfType<Border>().Class(className));
            style.Setters.Add(new Setter(Border.BackgroundProperty, this.FindResource(backgroundKey)));
            if (foregroundKey != null)
            {
                // Foreground is an inherited text property, so setting it on the pill Border
                // colors the TextBlock nested inside it.
                style.Setters.Add(new Setter(TextElement.ForegroundProperty, this.FindResource(foregroundKey)));
            }
            return style;
        }

        // Adds or removes className on target from the converter's result for the current
        // PaymentType with paymentType as parameter, so with Cash the pill gets IsCash and loses
        // the other three classes.
        void BindPaymentTypeClass(StyledElement target, string className, PaymentType paymentType)
        {
            var binding = new Binding("PaymentType")
            {
                Converter = (IValueConverter?)this.FindResource("EqualityConverter"),
                ConverterParameter = paymentType
            };
            target.BindClass(className, binding, null);
        }

        var grid = new Grid
        {
            Width = 90,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        // Styles sit on the grid so they reach the pill and dot below it; the ForDot variants
        // reuse the pill's foreground brushes as solid dot fills.
        grid.Styles.Add(BorderStyle("IsCash", "LightGreenBrush2", "GreenBrush3"));
        grid.Styles.Add(BorderStyle("IsCredit", "LightRedBrush", "RedBrush3"));
        grid.Styles.Add(BorderStyle("IsCheque", "BrownBackgroundBrush", "BrownBrush"));
        grid.Styles.Add(BorderStyle("IsTransfer", "GrayBackgroundBrush2", "GrayBrush2"));
        grid.Styles.Add(BorderStyle("IsCashForDot", "GreenBrush3", null));
        grid.Styles.Add(BorderStyle("IsCreditForDot", "RedBrush3", null));
        grid.Styles.Add(BorderStyle("IsChequeForDot", "BrownBrush", null));
        grid.Styles.Add(BorderStyle("IsTransferForDot", "GrayBrush2", null));

        var toggleButton = new ToggleButton
        {
            Name = "ScheduleAppointmentPaymentTypeToggleButton",
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(3, 0, 3, 0)
        };
        grid.Children.Add(toggleButton);
        // Two-way so opening from the view model checks the button, and a click updates the view
        // model flag.
        toggleButton.Bind(ToggleButton.IsCheckedProperty, new Binding("IsPaymentTypePopupOpen") { Mode = BindingMode.TwoWay });
        toggleButton.Bind(InputElement.IsEnabledProperty, new Binding("IsEditing"));
        toggleButton.Classes.Add("HasNoScale");
        toggleButton.Classes.Add("NoPadding");

        var pill = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 26,
            CornerRadius = new CornerRadius(12)
        };
        toggleButton.Content = pill;
        BindPaymentTypeClass(pill, "IsCash", PaymentType.Cash);
        BindPaymentTypeClass(pill, "IsCredit", PaymentType.Credit);
        BindPaymentTypeClass(pill, "IsCheque", PaymentType.Cheque);
        BindPaymentTypeClass(pill, "IsTransfer", PaymentType.Transfer);

        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(12, 0, 12, 0)
        };
        pill.Child = content;

        var dot = new Border
        {
            Height = 7,
            Width = 7,
            Opacity = 0.9,
            VerticalAlignment = VerticalAlignment.Center,
            CornerRadius = new CornerRadius(100),
            Margin = new Thickness(0, 0, 7, 0)
        };
        content.Children.Add(dot);
        BindPaymentTypeClass(dot, "IsCashForDot", PaymentType.Cash);
        BindPaymentTypeClass(dot, "IsCreditForDot", PaymentType.Credit);
        BindPaymentTypeClass(dot, "IsChequeForDot", PaymentType.Cheque);
        BindPaymentTypeClass(dot, "IsTransferForDot", PaymentType.Transfer);

        var text = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0)
        };
        content.Children.Add(text);
        // The localize extension may yield a binding or a plain value, so both cases are handled.
        var localizedText = new LanguageLocalizeExtension(new Binding("PaymentType")).ProvideValue(serviceProvider);
        if (localizedText is IBinding textBinding)
        {
            text.Bind(TextBlock.TextProperty, textBinding);
        }
        else
        {
            text.Text = localizedText?.ToString();
        }
        text.VerticalAlignment = VerticalAlignment.Center;
        text.TextAlignment = TextAlignment.Center;
        text.HorizontalAlignment = HorizontalAlignment.Center;

        var popup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true
        };
        grid.Children.Add(popup);
        popup.PlacementTarget = toggleButton;
        popup.Bind(Visual.IsVisibleProperty, new Binding("IsEditing"));
        // Bound to the button rather than the view model directly; a light dismiss sets IsOpen
        // false, which unchecks the button and, through its two-way binding, clears
        // IsPaymentTypePopupOpen.
        popup.Bind(Popup.IsOpenProperty, new Binding("IsChecked") { Source = toggleButton, Mode = BindingMode.TwoWay });

        var popupBorder = new Border
        {
            Background = new ImmutableSolidColorBrush(uint.MaxValue),
            CornerRadius = new CornerRadius(10),
            ClipToBounds = true
        };
        popup.Child = popupBorder;

        var paymentTypes = new ItemsControl();
        popupBorder.Child = paymentTypes;
        paymentTypes.Bind(ItemsControl.ItemsSourceProperty, new Binding("PaymentTypes"));
        // Each factory runs when the ItemsControl needs a panel or an item, passing on the same
        // service provider used for the cell's own localization.
        paymentTypes.ItemsPanel = new FuncTemplate<Panel?>(() => BuildPaymentTypesItemsPanel(serviceProvider));
        paymentTypes.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildPaymentTypeItem(serviceProvider));

        return grid;
    }
}
