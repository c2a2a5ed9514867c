/*
 * Builds the item template and items panel for a list of PaymentStatus values, with each item
 * drawn as a borderless button holding a coloured dot and a localized label.
 * CreateStatusItemTemplate calls CreateStatusItem for every item, and CreateStatusItem uses
 * CreateStatusBinding to toggle style classes by status. A click runs the SelectStatusCommand of
 * the enclosing popup, passing the item's status.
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
    public AddEditSupplierProjectView()
    {
        InitializeComponent();
    }

    private FuncDataTemplate<PaymentStatus> CreateStatusItemTemplate()
    {
        // Both template arguments are ignored, so every item gets a fresh control tree, and it
        // reads its PaymentStatus only through the inherited DataContext.
        return new FuncDataTemplate<PaymentStatus>((_, _) => CreateStatusItem());
    }

    private static FuncTemplate<Panel?> CreateStatusItemsPanel()
    {
        return new FuncTemplate<Panel?>(() =>
        {
            var panel = new StackPanel();
            // Spacing is set at Template priority, so a local value set on the panel later still
            // takes precedence.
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
        // The command is looked up on the DataContext of the nearest logical Popup ancestor, so
        // items must be shown inside a popup whose data context exposes SelectStatusCommand, or
        // the button gets no command.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectStatusCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(Popup),
                Tree = TreeType.Logical
            }
        });
        // An empty binding passes the item itself, the PaymentStatus, as the command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var statusBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 27
        };
        // A status that is neither Pending nor Paid gets neither class, so the border keeps only
        // its base styling.
        statusBorder.BindClass("IsPending", CreateStatusBinding(PaymentStatus.Pending), null!);
        statusBorder.BindClass("IsPaid", CreateStatusBinding(PaymentStatus.Paid), null!);
        button.Content = statusBorder;

        var contentPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal
        };
        // Resource lookups are optional, so a missing key leaves the default margin or radius in
        // place.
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
        // ProvideValue gets a null service provider, and its result may be a binding that tracks
        // the item or a plain value set once.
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
        // The binding reads the item itself and passes it to the converter with the status as
        // parameter, so the class is on only when the converter says they match; a missing
        // EqualityConverter resource leaves Converter null.
        return new Binding(".")
        {
            Converter = this.FindResource("EqualityConverter") as IValueConverter,
            ConverterParameter = status
        };
    }
}
