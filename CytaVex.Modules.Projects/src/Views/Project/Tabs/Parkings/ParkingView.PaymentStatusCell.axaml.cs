/*
 * Builds, in code, a payment-status cell for the parking view. The cell is a toggle button showing
 * a rounded pill with a colored dot and localized status text, plus a popup below it that lists
 * the available status types. The colors come from styles added to the grid. Those styles match
 * classes switched on the borders by bindings that test the bound Status against Pending or Paid.
 * The button's IsChecked and the popup's IsOpen are bound two-way, and both controls depend on
 * IsEditing. Resources are looked up on this control first, then on the application.
 */
using Avalonia.Markup.Xaml;
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Parkings;
using cytaVex.Projects;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Parkings;

public partial class ParkingView : ReactiveUserControl<ParkingViewModel>
{
    public ParkingView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The service provider is passed on to the localize extension and to the popup list's panel
    /// and item template builders, so every part resolves against the same provider.
    /// </summary>
    private Control BuildPaymentStatusCell(IServiceProvider serviceProvider)
    {
        var grid = new Grid
        {
            Width = 100,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        // The styles are attached to the grid so they reach the Borders inside it. The pill styles
        // also set TextElement.Foreground, which the status TextBlock inherits as its text color.
        grid.Styles.Add(CreateBorderStyle("IsPending", "LightRedBrush", "RedBrush3"));
        grid.Styles.Add(CreateBorderStyle("IsPaid", "LightGreenBrush2", "GreenBrush3"));
        // The dot styles pass a null foreground key, so only the background setter is added.
        grid.Styles.Add(CreateBorderStyle("IsPendingForDot", "RedBrush3", null));
        grid.Styles.Add(CreateBorderStyle("IsPaidForDot", "GreenBrush3", null));

        var statusToggleButton = new ToggleButton
        {
            Name = "ScheduleAppointmentStatusToggleButton",
            Background = Brushes.Transparent,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(3, 0, 3, 0)
        };
        // While IsEditing is false the button is disabled, so the status list cannot be opened by
        // clicking.
        statusToggleButton.Bind(InputElement.IsEnabledProperty, new Binding("IsEditing"));
        statusToggleButton.Classes.Add("HasNoScale");
        statusToggleButton.Classes.Add("NoPadding");
        grid.Children.Add(statusToggleButton);

        var statusBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 26,
            CornerRadius = new CornerRadius(12)
        };
        // Each class is present only while the converted binding is true. A Status matching
        // neither value leaves the pill without a class and therefore without a styled background.
        statusBorder.BindClass("IsPending", CreateStatusBinding(PaymentStatus.Pending), null);
        statusBorder.BindClass("IsPaid", CreateStatusBinding(PaymentStatus.Paid), null);
        statusToggleButton.Content = statusBorder;

        var statusPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(12, 0, 12, 0)
        };
        statusBorder.Child = statusPanel;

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
        statusPanel.Children.Add(statusDot);

        var statusText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // The extension may return a binding, which keeps the text live as Status changes, or a
        // plain value, which is set once. A null result leaves the text null.
        var localizedStatus = new LanguageLocalizeExtension(new Binding("Status")).ProvideValue(serviceProvider);
        if (localizedStatus is IBinding localizedBinding)
            statusText.Bind(TextBlock.TextProperty, localizedBinding);
        else
            statusText.Text = localizedStatus?.ToString();
        statusPanel.Children.Add(statusText);

        var statusPopup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true,
            PlacementTarget = statusToggleButton
        };
        // Hiding the popup outside edit mode keeps a checked button from showing the list once
        // editing ends.
        statusPopup.Bind(Visual.IsVisibleProperty, new Binding("IsEditing"));
        // Because the binding is two-way, a light dismiss closes the popup and also unchecks the
        // button, so the next click opens it again.
        statusPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked")
        {
            Source = statusToggleButton,
            Mode = BindingMode.TwoWay
        });
        grid.Children.Add(statusPopup);

        var statusListBorder = new Border
        {
            Background = Brushes.White,
            CornerRadius = new CornerRadius(10),
            ClipToBounds = true
        };
        statusPopup.Child = statusListBorder;

        var statusList = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel>(() => BuildStatusItemsPanel(serviceProvider)),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildStatusItemTemplate(serviceProvider))
        };
        statusList.Bind(ItemsControl.ItemsSourceProperty, new Binding("StatusTypes"));
        statusListBorder.Child = statusList;

        return grid;
    }

    private Style CreateBorderStyle(string className, string backgroundKey, string foregroundKey)
    {
        // The selector matches only Border elements that carry the given class.
        var style = new Style(x => x.OfType<Border>().Class(className));
        style.Setters.Add(new Setter(Border.BackgroundProperty, FindStaticResource(backgroundKey)));
        if (foregroundKey != null)
            style.Setters.Add(new Setter(TextElement.ForegroundProperty, FindStaticResource(foregroundKey)));
        return style;
    }

    private Binding CreateStatusBinding(PaymentStatus status)
    {
        // The resource keyed EqualityConverter is cast to IValueConverter. If the lookup finds
        // nothing, the null casts through and the binding has no converter.
        return new Binding("Status")
        {
            Converter = (IValueConverter)FindStaticResource("EqualityConverter"),
            ConverterParameter = status
        };
    }

    private object FindStaticResource(string key)
    {
        // The lookup searches this control's resources and its ancestors first. It then falls back
        // to the application, and returns null if there is no current application or the key is
        // not found there.
        if (this.TryFindResource(key, out var value))
            return value;
        return Application.Current?.FindResource(key);
    }
}
