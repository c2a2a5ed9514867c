/*
 * Builds, in code, the button template for one payment-type choice in the appointment dialog's
 * popup list, where each button's DataContext is one PaymentType value. BuildPaymentTypeButton
 * nests a border, a horizontal panel, a coloured dot and a localized label inside the button.
 * CreatePaymentTypeBinding supplies the per-type bindings that toggle style classes on the border
 * and the dot. It needs the service provider so the label's localization can be resolved.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Enums;
using cytaVex.ViewModels.Project.Others;
using System;

namespace cytaVex.Modules.Projects.Views.Project.Others;

public partial class AddScheduleAppointmentView : Border
{
    /// <summary>
    /// Returns the button as the root control. The payment value reaches every child through the
    /// inherited DataContext, not through parameters.
    /// </summary>
    private Control BuildPaymentTypeButton(IServiceProvider serviceProvider)
    {
        var button = new Button
        {
            BorderThickness = new Thickness(0),
            Width = 100,
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
        };
        button.Classes.Add("NoScale");
        button.Classes.Add("NoPadding");
        // The button's own DataContext is the item, so the command is looked up on the DataContext
        // of the nearest Popup in the logical tree.
        button.Bind(Button.CommandProperty, new Binding("DataContext." + nameof(AddScheduleAppointmentViewModel.SelectPaymentTypeCommand))
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(Popup),
                Tree = TreeType.Logical
            }
        });
        // A path-less binding passes the item itself as the parameter of SelectPaymentTypeCommand.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var content = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 27
        };
        // Each class is driven by a binding that compares the item with one payment type, so
        // styles can match the item's type.
        content.BindClass("IsCash", CreatePaymentTypeBinding(PaymentType.Cash), null);
        content.BindClass("IsCredit", CreatePaymentTypeBinding(PaymentType.Credit), null);
        content.BindClass("IsCheque", CreatePaymentTypeBinding(PaymentType.Cheque), null);
        content.BindClass("IsTransfer", CreatePaymentTypeBinding(PaymentType.Transfer), null);
        button.Content = content;

        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(12, 0, 12, 0)
        };
        content.Child = panel;

        var dot = new Border
        {
            Height = 7,
            Width = 7,
            Opacity = 0.9,
            VerticalAlignment = VerticalAlignment.Center,
            CornerRadius = new CornerRadius(100),
            Margin = new Thickness(0, 0, 7, 0)
        };
        // The dot uses a separate set of ForDot classes so that styles can give it its own look
        // for each payment type.
        dot.BindClass("IsCashForDot", CreatePaymentTypeBinding(PaymentType.Cash), null);
        dot.BindClass("IsCreditForDot", CreatePaymentTypeBinding(PaymentType.Credit), null);
        dot.BindClass("IsChequeForDot", CreatePaymentTypeBinding(PaymentType.Cheque), null);
        dot.BindClass("IsTransferForDot", CreatePaymentTypeBinding(PaymentType.Transfer), null);
        panel.Children.Add(dot);

        var label = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // The item itself is handed to the localizer. The result is bound if it is a binding,
        // otherwise it is set once as text.
        var localizedText = new LanguageLocalizeExtension(new Binding()).ProvideValue(serviceProvider);
        if (localizedText is IBinding textBinding)
            label.Bind(TextBlock.TextProperty, textBinding);
        else
            label.Text = localizedText?.ToString();
        panel.Children.Add(label);

        return button;
    }

    private Binding CreatePaymentTypeBinding(PaymentType paymentType)
    {
        // Binds to the DataContext itself. The "EqualityConverter" resource is looked up from this
        // view, with the given type as its parameter.
        return new Binding(".")
        {
            Converter = this.FindResource("EqualityConverter") as IValueConverter,
            ConverterParameter = paymentType
        };
    }
}
