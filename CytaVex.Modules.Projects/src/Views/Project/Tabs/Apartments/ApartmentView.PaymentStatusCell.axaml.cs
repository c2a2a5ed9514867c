/*
 * Builds in code the payment-status cell for ApartmentView: a toggle button showing a rounded pill
 * with a coloured dot and localized status text, plus a popup that lists the status choices. The
 * pill and dot get CSS-like classes through bindings that run Status through the EqualityConverter
 * resource with Pending or Paid as the parameter. Styles added to the cell's grid map those
 * classes to brushes looked up from resources. The popup's open state follows the toggle's
 * IsChecked, and both the button's enabled state and the popup's visibility follow IsEditing.
 */
using System;
using System.Reactive.Disposables;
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
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;
using cytaVex.Projects;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Apartments;

public partial class ApartmentView : ReactiveUserControl<ApartmentViewModel>
{
    /// <summary>
    /// Used both as the control's Name and as the key registered in the supplied name scope, so the
    /// two must stay equal for lookups by name to find the button.
    /// </summary>
    private const string StatusToggleButtonName = "ScheduleAppointmentStatusToggleButton";

    /// <summary>
    /// The service provider supplies the name scope for registering the toggle and the context for
    /// the localize extension; the returned grid holds the toggle and the popup as siblings.
    /// </summary>
    private Control BuildPaymentStatusCell(IServiceProvider serviceProvider)
    {
        var grid = new Grid
        {
            Width = 100,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        // Styles sit on the grid so they reach the nested Borders; the pill styles also set an
        // inherited foreground for the text, while the dot styles pass null so only a background
        // setter is added.
        grid.Styles.Add(CreateBorderStyle("IsPending", "LightRedBrush", "RedBrush3"));
        grid.Styles.Add(CreateBorderStyle("IsPaid", "LightGreenBrush2", "GreenBrush3"));
        grid.Styles.Add(CreateBorderStyle("IsPendingForDot", "RedBrush3", null));
        grid.Styles.Add(CreateBorderStyle("IsPaidForDot", "GreenBrush3", null));

        var toggleButton = new ToggleButton
        {
            Name = StatusToggleButtonName
        };
        (serviceProvider.GetService(typeof(INameScope)) as INameScope)?.Register(StatusToggleButtonName, toggleButton);
        // The button is enabled only while the row is in edit mode, so the popup cannot be toggled
        // open otherwise.
        toggleButton.Bind(InputElement.IsEnabledProperty, new Binding("IsEditing"));
        toggleButton.Classes.Add("HasNoScale");
        toggleButton.Classes.Add("NoPadding");
        toggleButton.Background = new ImmutableSolidColorBrush(Colors.Transparent);
        toggleButton.VerticalAlignment = VerticalAlignment.Center;
        toggleButton.Margin = new Thickness(3, 0, 3, 0);

        var statusBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 26,
            CornerRadius = new CornerRadius(12)
        };
        // A status other than Pending or Paid goes through both bindings to each class in turn,
        // which leaves the pill without a styled background.
        statusBorder.BindClass("IsPending", CreateStatusBinding(PaymentStatus.Pending), null);
        statusBorder.BindClass("IsPaid", CreateStatusBinding(PaymentStatus.Paid), null);

        var statusDot = new Border
        {
            Height = 7,
            Width = 7,
            Opacity = 0.9,
            VerticalAlignment = VerticalAlignment.Center,
            CornerRadius = new CornerRadius(100),
            Margin = new Thickness(0, 0, 7, 0)
        };
        statusDot.BindClass("IsPendingForDot", CreateStatusBinding(PaymentStatus.Pending), null);
        statusDot.BindClass("IsPaidForDot", CreateStatusBinding(PaymentStatus.Paid), null);

        var statusText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0)
        };
        // The localize extension may return a binding or a plain value, so both outcomes are
        // handled; null leaves the text null.
        var localizedStatus = new LanguageLocalizeExtension(new Binding("Status")).ProvideValue(serviceProvider);
        if (localizedStatus is IBinding localizedBinding)
            statusText.Bind(TextBlock.TextProperty, localizedBinding);
        else
            statusText.Text = localizedStatus?.ToString();
        statusText.VerticalAlignment = VerticalAlignment.Center;
        statusText.TextAlignment = TextAlignment.Center;
        statusText.HorizontalAlignment = HorizontalAlignment.Center;

        var statusPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(12, 0, 12, 0)
        };
        statusPanel.Children.Add(statusDot);
        statusPanel.Children.Add(statusText);

        statusBorder.Child = statusPanel;
        toggleButton.Content = statusBorder;
        grid.Children.Add(toggleButton);

        var popup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true,
            PlacementTarget = toggleButton
        };
        // Hidden outside edit mode even if the toggle stays checked.
        popup.Bind(Visual.IsVisibleProperty, new Binding("IsEditing"));
        // Two-way, so a light-dismiss click that closes the popup also unchecks the toggle, and
        // checking the toggle opens it.
        popup.Bind(Popup.IsOpenProperty, new Binding("IsChecked")
        {
            Source = toggleButton,
            Mode = BindingMode.TwoWay
        });

        var statusTypes = new ItemsControl();
        statusTypes.Bind(ItemsControl.ItemsSourceProperty, new Binding("StatusTypes"));
        // Both are factories, so every use builds new controls; the item template ignores the item
        // and relies on the inherited data context.
        statusTypes.ItemsPanel = new FuncTemplate<Panel>(() => BuildStatusItemsPanel(serviceProvider));
        statusTypes.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildStatusItemTemplate(serviceProvider));

        popup.Child = new Border
        {
            Background = new ImmutableSolidColorBrush(Colors.White),
            CornerRadius = new CornerRadius(10),
            ClipToBounds = true,
            Child = statusTypes
        };
        grid.Children.Add(popup);

        return grid;
    }

    /// <summary>
    /// Brushes are resolved once through this control's resources when the style is created, not
    /// each time the style is applied.
    /// </summary>
    private Style CreateBorderStyle(string className, string backgroundKey, string? foregroundKey)
    {
        var style = new Style(x => x.OfType<Border>().Class(className));
        style.Setters.Add(new Setter(Border.BackgroundProperty, this.FindResource(backgroundKey)));
        if (foregroundKey != null)
            style.Setters.Add(new Setter(TextElement.ForegroundProperty, this.FindResource(foregroundKey)));
        return style;
    }

    /// <summary>
    /// The status to compare goes in as ConverterParameter; because of the as-cast, a resource
    /// under that key that is not an IValueConverter leaves Converter null.
    /// </summary>
    private Binding CreateStatusBinding(PaymentStatus status) =>
        new Binding("Status")
        {
            Converter = this.FindResource("EqualityConverter") as IValueConverter,
            ConverterParameter = status
        };
}
