/*
 * Builds, in code, the pieces of a payment-type picker for the apartment view: a stack panel with
 * no spacing, and an item button for one payment value. Each button runs ChangePaymentTypeCommand
 * from the data context of the nearest Popup, passing the item's own data context. The border and
 * dot get style classes chosen by running the EqualityConverter resource on that data context
 * against each PaymentType. BindPaymentTypeClass is the helper shared by those eight class
 * bindings.
 */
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
using Avalonia.Threading;
using CytaVex.Controls;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Enums;
using cytaVex.Modules.Admin.Views;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;
using System;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Apartments;

public partial class ApartmentView : ReactiveUserControl<ApartmentViewModel>
{
    public ApartmentView()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private static Control BuildPaymentTypesPanel(IServiceProvider serviceProvider)
    {
        var panel = new StackPanel();
        // At Template priority, a local value set on the panel later still replaces this zero
        // spacing.
        panel.SetValue(StackPanel.SpacingProperty, 0d, BindingPriority.Template);
        return panel;
    }

    private Control BuildPaymentTypeItem(IServiceProvider serviceProvider)
    {
        // The as-cast gives null if the resource is missing or is not a converter, and that null
        // is passed on to every class binding below.
        var equalityConverter = this.FindResource("EqualityConverter") as IValueConverter;

        var button = new Button();
        button.Classes.Add("NoScale");
        button.Classes.Add("NoPadding");
        button.BorderThickness = new Thickness(0, 0, 0, 0);
        button.Width = 100;
        // A fully transparent brush lets the whole button area take clicks while showing no fill.
        button.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
        // Popup content has its own visual root, so the ancestor search walks the logical tree to
        // reach the Popup whose DataContext holds the command.
        button.Bind(Button.CommandProperty, new Binding("DataContext.ChangePaymentTypeCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(Popup),
                Tree = TreeType.Logical
            }
        });
        // An empty Binding takes the item's own DataContext, so the command receives the payment
        // value this button stands for.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var border = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 27
        };
        button.Content = border;
        // These four classes on the border all come from the same data context, one per
        // PaymentType, so styles can color each kind of item.
        BindPaymentTypeClass(border, "IsCash", equalityConverter, PaymentType.Cash);
        BindPaymentTypeClass(border, "IsCredit", equalityConverter, PaymentType.Credit);
        BindPaymentTypeClass(border, "IsCheque", equalityConverter, PaymentType.Cheque);
        BindPaymentTypeClass(border, "IsTransfer", equalityConverter, PaymentType.Transfer);

        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(12, 0, 12, 0)
        };
        border.Child = content;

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
        BindPaymentTypeClass(dot, "IsCashForDot", equalityConverter, PaymentType.Cash);
        BindPaymentTypeClass(dot, "IsCreditForDot", equalityConverter, PaymentType.Credit);
        BindPaymentTypeClass(dot, "IsChequeForDot", equalityConverter, PaymentType.Cheque);
        BindPaymentTypeClass(dot, "IsTransferForDot", equalityConverter, PaymentType.Transfer);

        var label = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0, 0, 0, 0)
        };
        content.Children.Add(label);
        // ProvideValue may return a binding or a plain value. A binding is attached to Text; any
        // other result is used only if it is a string.
        var localizedText = new LanguageLocalizeExtension(new Binding()).ProvideValue(serviceProvider);
        if (localizedText is IBinding textBinding)
            label.Bind(TextBlock.TextProperty, textBinding);
        else
            label.Text = localizedText as string;
        label.VerticalAlignment = VerticalAlignment.Center;
        label.TextAlignment = TextAlignment.Center;
        label.HorizontalAlignment = HorizontalAlignment.Center;

        return button;
    }

    private static void BindPaymentTypeClass(StyledElement element, string className, IValueConverter? converter, PaymentType paymentType)
    {
        // The class is on while the converted binding value is true.
        element.BindClass(className, new Binding(".")
        {
            Converter = converter,
            ConverterParameter = paymentType
        }, null);
    }
}
