/*
 * Builds the action strip for each row of the bookings page in code: a centered RowActions host
 * whose StackPanel holds nine ToolbarAction buttons. Each button takes its icon from application
 * resources and may have its visibility bound to a flag on the row. Each runs a command on the
 * page's view model, with the row's data as the parameter. Labels come from the localization
 * extension, except the next-step label, which the row supplies.
 */
namespace CytaVex.Modules.Listings.Views;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Listings.ViewModels;
using ReactiveUI;

public partial class BookingsPage : ReactiveUserControl<BookingsViewModel>
{
    private static RowActions BuildRowActions()
    {
        var rowActions = new RowActions
        {
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        rowActions.Classes.Add("IsClickAbleElement");

        // The buttons appear in the order they are added to this panel.
        var panel = new StackPanel();
        rowActions.Actions = panel;

        // Open gets no visibility binding, so no row flag hides it.
        var open = AddAction(panel, "OpenInNewWindowIcon", null, "OpenCommand");
        SetLocalizedText(open, "BookingOpen");

        var nextStep = AddAction(panel, "ArrowRightIcon", "HasNextStep", "NextStepCommand");
        // This label is bound to the row rather than localized, so its text can differ from one
        // booking to the next.
        nextStep.Bind(ToolbarAction.TextProperty, new Binding("NextStepLabel"));

        var edit = AddAction(panel, "EditIcon", "CanEdit", "EditCommand");
        SetLocalizedText(edit, "Edit");

        var printNote = AddAction(panel, "PrintUnfilledIcon", "CanPrintNote", "PrintNoteCommand");
        SetLocalizedText(printNote, "BookingNote");

        var settle = AddAction(panel, "CashierIcon", "CanSettle", "BeginSettleCommand");
        SetLocalizedText(settle, "BookingSettle");

        var confirm = AddAction(panel, "UserTickedIcon", "CanConfirm", "ConfirmCommand");
        SetLocalizedText(confirm, "BookingConfirm");

        var checkIn = AddAction(panel, "ArrowRightIcon", "CanCheckIn", "CheckInCommand");
        SetLocalizedText(checkIn, "BookingCheckIn");

        var checkOut = AddAction(panel, "LogoutIcon", "CanCheckOut", "CheckOutCommand");
        SetLocalizedText(checkOut, "BookingCheckOut");

        var cancel = AddAction(panel, "CancelIcon", "CanCancel", "BeginCancelCommand");
        SetLocalizedText(cancel, "Cancel");

        return rowActions;
    }

    /// <summary>
    /// Paths without a source, such as visibilityPath, resolve against the DataContext the button
    /// inherits.
    /// </summary>
    private static ToolbarAction AddAction(Panel panel, string iconKey, string? visibilityPath, string commandName)
    {
        var action = new ToolbarAction();
        panel.Children.Add(action);

        action.SetValue(ToolbarAction.IconProperty, FindIcon(iconKey));

        if (visibilityPath != null)
        {
            action.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        }

        // The commands live on the DataContext of the nearest UserControl rather than on the row,
        // which is why the ancestor is looked up. For example, "EditCommand" becomes the path
        // "DataContext.EditCommand".
        action.Bind(ToolbarAction.CommandProperty, new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl),
            },
        });
        // An empty Binding passes the button's own DataContext, so the command receives the
        // clicked row.
        action.Bind(ToolbarAction.CommandParameterProperty, new Binding());

        return action;
    }

    private static object? FindIcon(string key)
    {
        // Returns null when no Application is current.
        return Application.Current?.FindResource(key);
    }

    private static void SetLocalizedText(ToolbarAction action, string key)
    {
        // The result may be a binding or a plain value, and the branch below applies each in the
        // matching way.
        var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
        if (value is IBinding binding)
        {
            action.Bind(ToolbarAction.TextProperty, binding);
        }
        else
        {
            action.SetValue(ToolbarAction.TextProperty, value);
        }
    }
}
