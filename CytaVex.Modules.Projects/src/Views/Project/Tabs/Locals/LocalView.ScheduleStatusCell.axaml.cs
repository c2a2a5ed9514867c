/*
 * Builds, in code, a payment-status cell for a schedule appointment: a pill-shaped toggle button
 * holding a colored dot and localized status text, and a popup listing the status choices. Pill
 * and dot colors come from style classes switched on by bindings that test whether the row's
 * Status equals Pending or Paid. The popup's open state is two-way bound to the button's
 * IsChecked. The button's enablement and the popup's visibility both follow IsEditing, and all
 * bindings resolve against the cell's data context.
 */
using Avalonia.Controls;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.ReactiveUI;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Locals;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Modules.Projects.ViewModels;
using Avalonia;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using cytaVex.Projects;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Locals;

public partial class LocalView : ReactiveUserControl<LocalViewModel>
{
    private Control BuildScheduleAppointmentStatusCell()
    {
        var grid = new Grid
        {
            Width = 100,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        // Styles added to the grid reach only Borders inside this cell. Each brush is looked up
        // once, when the cell is built, and the setter keeps that value rather than tracking later
        // resource changes.
        grid.Styles.Add(new Style(x => x.OfType<Border>().Class("IsPending"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, this.FindResource("LightRedBrush")),
                new Setter(TextElement.ForegroundProperty, this.FindResource("RedBrush3"))
            }
        });
        grid.Styles.Add(new Style(x => x.OfType<Border>().Class("IsPaid"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, this.FindResource("LightGreenBrush2")),
                new Setter(TextElement.ForegroundProperty, this.FindResource("GreenBrush3"))
            }
        });
        // The dot gets its own classes because it shows the strong color as its background, while
        // the pill pairs a light background with a strong foreground.
        grid.Styles.Add(new Style(x => x.OfType<Border>().Class("IsPendingForDot"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, this.FindResource("RedBrush3"))
            }
        });
        grid.Styles.Add(new Style(x => x.OfType<Border>().Class("IsPaidForDot"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, this.FindResource("GreenBrush3"))
            }
        });

        var statusToggleButton = new ToggleButton
        {
            Name = "ScheduleAppointmentStatusToggleButton"
        };
        grid.Children.Add(statusToggleButton);
        // Outside editing the button is disabled, so the popup cannot be opened by clicking.
        statusToggleButton.Bind(ToggleButton.IsEnabledProperty, new Binding("IsEditing"));
        statusToggleButton.Classes.Add("HasNoScale");
        statusToggleButton.Classes.Add("NoPadding");
        statusToggleButton.Background = new ImmutableSolidColorBrush(Colors.Transparent);
        statusToggleButton.VerticalAlignment = VerticalAlignment.Center;
        statusToggleButton.Margin = new Thickness(3, 0, 3, 0);

        var statusBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 26,
            CornerRadius = new CornerRadius(12)
        };
        statusToggleButton.Content = statusBorder;
        // A Status that is neither Pending nor Paid turns on no class, so the pill keeps no
        // colored background.
        statusBorder.BindClass("IsPending", StatusEqualsBinding(PaymentStatus.Pending), null);
        statusBorder.BindClass("IsPaid", StatusEqualsBinding(PaymentStatus.Paid), null);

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
        statusPanel.Children.Add(statusDot);
        statusDot.BindClass("IsPendingForDot", StatusEqualsBinding(PaymentStatus.Pending), null);
        statusDot.BindClass("IsPaidForDot", StatusEqualsBinding(PaymentStatus.Paid), null);

        var statusText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0)
        };
        statusPanel.Children.Add(statusText);
        // ProvideValue may return either a binding or a plain value. A binding keeps the text
        // following Status; anything else is set once as text, and null leaves the text null.
        var localizedStatus = new LanguageLocalizeExtension(new Binding("Status")).ProvideValue(null);
        if (localizedStatus is IBinding localizedStatusBinding)
            statusText.Bind(TextBlock.TextProperty, localizedStatusBinding);
        else
            statusText.Text = localizedStatus?.ToString();
        statusText.VerticalAlignment = VerticalAlignment.Center;
        statusText.TextAlignment = TextAlignment.Center;
        statusText.HorizontalAlignment = HorizontalAlignment.Center;

        var statusPopup = new Popup();
        grid.Children.Add(statusPopup);
        statusPopup.Placement = PlacementMode.BottomEdgeAlignedLeft;
        statusPopup.IsLightDismissEnabled = true;
        statusPopup.PlacementTarget = statusToggleButton;
        // The popup also stays hidden outside editing, even if IsChecked is true.
        statusPopup.Bind(Popup.IsVisibleProperty, new Binding("IsEditing"));
        // Two-way mode lets a light-dismiss close write false back to IsChecked, so the button
        // unchecks and the next click opens the popup again.
        statusPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked")
        {
            Source = statusToggleButton,
            Mode = BindingMode.TwoWay
        });

        var popupBorder = new Border
        {
            Background = new ImmutableSolidColorBrush(Colors.White),
            CornerRadius = new CornerRadius(10),
            ClipToBounds = true
        };
        statusPopup.Child = popupBorder;

        var statusTypesList = new ItemsControl();
        popupBorder.Child = statusTypesList;
        statusTypesList.Bind(ItemsControl.ItemsSourceProperty, new Binding("StatusTypes"));
        statusTypesList.ItemsPanel = new FuncTemplate<Panel>(BuildStatusTypesItemsPanel);
        // The template ignores its item and parameters and always builds the same control; each
        // item's content must come from bindings on that item's data context.
        statusTypesList.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildStatusTypeItem());

        return grid;
    }

    /// <summary>
    /// Binds Status through the EqualityConverter resource, with the given status as parameter, and
    /// its result toggles a style class. The cast throws if that resource is not an
    /// IValueConverter.
    /// </summary>
    private Binding StatusEqualsBinding(PaymentStatus status)
    {
        return new Binding("Status")
        {
            Converter = (IValueConverter)this.FindResource("EqualityConverter"),
            ConverterParameter = status
        };
    }
}
