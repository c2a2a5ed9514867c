/*
 * Builds the parking view's payment-type cell in code. The cell is a toggle button showing a
 * rounded pill, with a coloured dot and the localized payment-type text, and a light-dismiss popup
 * listing the available payment types. The toggle's checked state is two-way bound to
 * IsPaymentTypePopupOpen, and the popup's IsOpen is two-way bound to the toggle, so the view
 * model, a click or a dismissal can each open or close it. Colouring is done with style classes:
 * BindPaymentTypeClasses switches per-type classes on a border through PaymentTypeIs bindings, and
 * the BorderClassStyle styles added to the grid map those classes to resource brushes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Avalonia.Threading;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Enums;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Parkings;
using ReactiveUI;
using System;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Parkings;

public partial class ParkingView : ReactiveUserControl<ParkingViewModel>
{
    private Control BuildPaymentTypeCell(IServiceProvider serviceProvider)
    {
        var grid = new Grid
        {
            Width = 90,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        // The styles are added to the grid so they reach both the pill and the dot. These plain
        // class names set the pill's background and also its text foreground.
        grid.Styles.Add(BorderClassStyle("IsCash", "LightGreenBrush2", "GreenBrush3"));
        grid.Styles.Add(BorderClassStyle("IsCredit", "LightRedBrush", "RedBrush3"));
        grid.Styles.Add(BorderClassStyle("IsCheque", "BrownBackgroundBrush", "BrownBrush"));
        grid.Styles.Add(BorderClassStyle("IsTransfer", "GrayBackgroundBrush2", "GrayBrush2"));
        // The "ForDot" variants set only a background. They match the dot, whose classes are built
        // with the "ForDot" suffix.
        grid.Styles.Add(BorderClassStyle("IsCashForDot", "GreenBrush3"));
        grid.Styles.Add(BorderClassStyle("IsCreditForDot", "RedBrush3"));
        grid.Styles.Add(BorderClassStyle("IsChequeForDot", "BrownBrush"));
        grid.Styles.Add(BorderClassStyle("IsTransferForDot", "GrayBrush2"));

        var toggleButton = new ToggleButton
        {
            Name = "ScheduleAppointmentPaymentTypeToggleButton",
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(3, 0, 3, 0)
        };
        // Two-way, so opening or dismissing the popup writes the new state back to
        // IsPaymentTypePopupOpen.
        toggleButton.Bind(ToggleButton.IsCheckedProperty, new Binding("IsPaymentTypePopupOpen") { Mode = BindingMode.TwoWay });
        // Outside editing the button is disabled, so the popup cannot be opened by clicking.
        toggleButton.Bind(InputElement.IsEnabledProperty, new Binding("IsEditing"));
        toggleButton.Classes.Add("HasNoScale");
        toggleButton.Classes.Add("NoPadding");

        var labelBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 26,
            CornerRadius = new CornerRadius(12)
        };
        // An empty suffix gives the classes IsCash, IsCredit, IsCheque and IsTransfer, which match
        // the pill styles above.
        BindPaymentTypeClasses(labelBorder, string.Empty);

        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(12, 0, 12, 0)
        };

        var dot = new Border
        {
            Height = 7,
            Width = 7,
            Opacity = 0.9,
            VerticalAlignment = VerticalAlignment.Center,
            CornerRadius = new CornerRadius(100),
            Margin = new Thickness(0, 0, 7, 0)
        };
        BindPaymentTypeClasses(dot, "ForDot");
        content.Children.Add(dot);

        var paymentTypeText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // The extension can yield either a binding or a plain value. A binding keeps the text
        // following PaymentType, while a non-string plain value leaves the text null.
        object localizedText = new LanguageLocalizeExtension(new Binding("PaymentType")).ProvideValue(serviceProvider);
        if (localizedText is IBinding textBinding)
            paymentTypeText.Bind(TextBlock.TextProperty, textBinding);
        else
            paymentTypeText.Text = localizedText as string;
        content.Children.Add(paymentTypeText);

        labelBorder.Child = content;
        toggleButton.Content = labelBorder;
        grid.Children.Add(toggleButton);

        var popup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true,
            PlacementTarget = toggleButton
        };
        // Hides the popup whenever editing is off, even if IsOpen is still true.
        popup.Bind(Visual.IsVisibleProperty, new Binding("IsEditing"));
        // When a light dismiss closes the popup, IsChecked becomes false, and that change flows on
        // to IsPaymentTypePopupOpen through the toggle's binding.
        popup.Bind(Popup.IsOpenProperty, new Binding("IsChecked") { Source = toggleButton, Mode = BindingMode.TwoWay });

        // The panel and each item are built by helper methods that receive the same service
        // provider, for example for localization as in the text above.
        var paymentTypesList = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => BuildPaymentTypeItemsPanel(serviceProvider)),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildPaymentTypeItem(serviceProvider))
        };
        paymentTypesList.Bind(ItemsControl.ItemsSourceProperty, new Binding("PaymentTypes"));

        popup.Child = new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
            CornerRadius = new CornerRadius(10),
            ClipToBounds = true,
            Child = paymentTypesList
        };
        grid.Children.Add(popup);

        return grid;
    }

    private Style BorderClassStyle(string className, string backgroundKey, string? foregroundKey = null)
    {
        var style = new Style(selector => selector.OfType<Border>().Class(className));
        // The brush is looked up once, when the style is built, and stored as a fixed setter
        // value. This means later changes to that resource key are not picked up.
        style.Setters.Add(new Setter(Border.BackgroundProperty, this.FindResource(backgroundKey)));
        // With no foreground key, the style sets only the background, as the dot styles do.
        if (foregroundKey != null)
            style.Setters.Add(new Setter(TextElement.ForegroundProperty, this.FindResource(foregroundKey)));
        return style;
    }

    private void BindPaymentTypeClasses(Border border, string suffix)
    {
        // Each class is bound to its own comparison of PaymentType with one enum value. The pill
        // or dot therefore changes colour as soon as the row's payment type changes.
        border.BindClass("IsCash" + suffix, PaymentTypeIs(PaymentType.Cash), null);
        border.BindClass("IsCredit" + suffix, PaymentTypeIs(PaymentType.Credit), null);
        border.BindClass("IsCheque" + suffix, PaymentTypeIs(PaymentType.Cheque), null);
        border.BindClass("IsTransfer" + suffix, PaymentTypeIs(PaymentType.Transfer), null);
    }

    private Binding PaymentTypeIs(PaymentType paymentType)
    {
        // The converter is taken from resources under the key EqualityConverter, and the enum
        // value is passed as its parameter. The converter's result decides whether the class is
        // on.
        return new Binding("PaymentType")
        {
            Converter = (IValueConverter?)this.FindResource("EqualityConverter"),
            ConverterParameter = paymentType
        };
    }
}
