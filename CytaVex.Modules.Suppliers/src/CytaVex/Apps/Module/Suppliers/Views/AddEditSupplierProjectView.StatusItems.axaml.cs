/*
 * Builds the visuals for a list of PaymentStatus choices: a zero-spacing vertical panel, plus one
 * button per status containing a round dot and a localized caption. Each button's look follows
 * style classes chosen by comparing the item with Pending and Paid through CreateStatusBinding.
 * Clicking calls the enclosing popup's SelectStatusCommand with the chosen status.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Apps.Module.Suppliers.ViewModels;
using CytaVex.Projects;

namespace CytaVex.Apps.Module.Suppliers.Views;

public partial class AddEditSupplierProjectView : ReactiveUserControl<AddEditSupplierProjectViewModel>
{
    private FuncDataTemplate<PaymentStatus> CreateStatusItemTemplate()
    {
        // The template's item and namescope arguments are not used; CreateStatusItem runs once per
        // item and relies on DataContext to reach the status.
        return new FuncDataTemplate<PaymentStatus>((_, _) => CreateStatusItem());
    }

    private static FuncTemplate<Panel?> CreateStatusItemsPanel()
    {
        return new FuncTemplate<Panel?>(() =>
        {
            var panel = new StackPanel();
            // Zero spacing is applied at Template priority, so a locally set value on the panel
            // still overrides it.
            panel.SetValue(StackPanel.SpacingProperty, 0d, BindingPriority.Template);
            return panel;
        });
    }

    private Control CreateStatusItem()
    {
        var button = new Button
        {
            BorderThickness = new Thickness(0),
            Width = 100,
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
        };
        button.Classes.Add("NoScale");
        button.Classes.Add("NoPadding");
        // The command comes from the DataContext of the closest Popup in the logical tree; with no
        // such popup, or no SelectStatusCommand on its context, the button has no command.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectStatusCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(Popup),
                Tree = TreeType.Logical
            }
        });
        // A binding with no path makes the item's PaymentStatus the command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var statusBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 27
        };
        // Pending and Paid each toggle their own class; any other status matches neither and gets
        // no status class.
        statusBorder.BindClass("IsPending", CreateStatusBinding(PaymentStatus.Pending), null!);
        statusBorder.BindClass("IsPaid", CreateStatusBinding(PaymentStatus.Paid), null!);
        button.Content = statusBorder;

        var contentPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal
        };
        // When a resource key is not found, the margin or corner radius keeps its default.
        if (this.FindResource("GapComfortableX") is Thickness comfortableMargin)
        {
            contentPanel.Margin = comfortableMargin;
        }
        statusBorder.Child = contentPanel;

        var dot = new Border
        {
            Height = 7,
            Width = 7,
            Opacity = 0.9,
            VerticalAlignment = VerticalAlignment.Center
        };
        if (this.FindResource("CornerRadiusCircle") is CornerRadius circleRadius)
        {
            dot.CornerRadius = circleRadius;
        }
        if (this.FindResource("GapDefaultRight") is Thickness rightMargin)
        {
            dot.Margin = rightMargin;
        }
        dot.BindClass("IsPendingForDot", CreateStatusBinding(PaymentStatus.Pending), null!);
        dot.BindClass("IsPaidForDot", CreateStatusBinding(PaymentStatus.Paid), null!);
        contentPanel.Children.Add(dot);

        var label = new TextBlock
        {
            Margin = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        label.Classes.Add("BodyStrong");
        // With a null service provider, the extension returns either a binding that keeps the
        // label synced with the item or a value written once as text.
        var localizedText = new LanguageLocalizeExtension(new Binding()).ProvideValue(null!);
        if (localizedText is IBinding textBinding)
        {
            label.Bind(TextBlock.TextProperty, textBinding);
        }
        else
        {
            label.Text = localizedText?.ToString();
        }
        contentPanel.Children.Add(label);

        return button;
    }

    private Binding CreateStatusBinding(PaymentStatus status)
    {
        // The item is handed to the converter together with the status, so the class applies only
        // when the converter reports a match; without the EqualityConverter resource the Converter
        // stays null.
        return new Binding(".")
        {
            Converter = this.FindResource("EqualityConverter") as IValueConverter,
            ConverterParameter = status
        };
    }
}
