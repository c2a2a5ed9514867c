/*
 * Builds, in code, a button for choosing a payment type in the supplier project view; the button's
 * data context is expected to be one PaymentType value. Clicking runs the selection command of the
 * enclosing popup with that value, while a colored dot and a localized label show it.
 * BindPaymentTypeClass switches style classes on the border and dot by comparing the value against
 * each PaymentType, and ValueTargetProvider lets the localization markup extension run outside
 * XAML.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Suppliers.ViewModels;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Enums;

namespace CytaVex.Apps.Module.Suppliers.Views;

public partial class AddEditSupplierProjectView : ReactiveUserControl<AddEditSupplierProjectViewModel>
{
    private Button BuildPaymentTypeButton()
    {
        var button = new Button();
        button.Classes.Add("NoScale");
        button.Classes.Add("NoPadding");
        button.BorderThickness = new Thickness(0);
        button.Width = 100;
        button.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
        // The command is read from the DataContext of the nearest Popup found by walking up the
        // logical tree, because the button's own DataContext is the payment type value rather than
        // the view model.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectPaymentTypeCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(Popup),
                Tree = TreeType.Logical
            }
        });
        // A path-less Binding passes the button's own DataContext, the payment type, as the
        // command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var border = new Border();
        button.Content = border;
        border.HorizontalAlignment = HorizontalAlignment.Stretch;
        border.VerticalAlignment = VerticalAlignment.Center;
        border.Height = 27;
        // Each call binds one class, so the border's look depends on whichever payment type the
        // EqualityConverter matches for the current value.
        BindPaymentTypeClass(border, "IsCash", PaymentType.Cash);
        BindPaymentTypeClass(border, "IsCredit", PaymentType.Credit);
        BindPaymentTypeClass(border, "IsCheque", PaymentType.Cheque);
        BindPaymentTypeClass(border, "IsTransfer", PaymentType.Transfer);

        var stackPanel = new StackPanel();
        border.Child = stackPanel;
        stackPanel.Orientation = Orientation.Horizontal;
        stackPanel.Margin = (Thickness)this.FindResource("GapComfortableX")!;

        var dot = new Border();
        stackPanel.Children.Add(dot);
        dot.Height = 7;
        dot.Width = 7;
        dot.Opacity = 0.9;
        dot.VerticalAlignment = VerticalAlignment.Center;
        dot.CornerRadius = (CornerRadius)this.FindResource("CornerRadiusCircle")!;
        dot.Margin = (Thickness)this.FindResource("GapDefaultRight")!;
        // The dot gets its own class set so its color can be styled apart from the border's.
        BindPaymentTypeClass(dot, "IsCashForDot", PaymentType.Cash);
        BindPaymentTypeClass(dot, "IsCreditForDot", PaymentType.Credit);
        BindPaymentTypeClass(dot, "IsChequeForDot", PaymentType.Cheque);
        BindPaymentTypeClass(dot, "IsTransferForDot", PaymentType.Transfer);

        var textBlock = new TextBlock();
        stackPanel.Children.Add(textBlock);
        textBlock.Classes.Add("BodyStrong");
        textBlock.Margin = new Thickness(0);
        // The markup extension is given the TextBlock and its TextProperty as its target, as XAML
        // would supply them, and it may return either a binding or plain text, so both cases are
        // handled below.
        var text = new LanguageLocalizeExtension(new Binding())
            .ProvideValue(new ValueTargetProvider(textBlock, TextBlock.TextProperty));
        if (text is IBinding textBinding)
            textBlock.Bind(TextBlock.TextProperty, textBinding);
        else
            textBlock.Text = text as string;
        textBlock.VerticalAlignment = VerticalAlignment.Center;
        textBlock.TextAlignment = TextAlignment.Center;
        textBlock.HorizontalAlignment = HorizontalAlignment.Center;

        return button;
    }

    private void BindPaymentTypeClass(StyledElement element, string className, PaymentType paymentType)
    {
        // The "." path compares the whole DataContext, with the PaymentType given as the converter
        // parameter, and the class is toggled by the converter's result.
        var binding = new Binding(".")
        {
            Converter = (IValueConverter)this.FindResource("EqualityConverter")!,
            ConverterParameter = paymentType
        };
        element.BindClass(className, binding, null!);
    }

    /// <summary>
    /// A minimal service provider that answers only IProvideValueTarget requests with itself and
    /// returns null for any other service type.
    /// </summary>
    private sealed class ValueTargetProvider : IServiceProvider, IProvideValueTarget
    {
        public ValueTargetProvider(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        public object? GetService(Type serviceType) =>
            serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
