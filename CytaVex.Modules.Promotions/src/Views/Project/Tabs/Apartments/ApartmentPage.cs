/*
 * Builds the apartment side panel in code. It shows the name as a title and the status passed
 * through LocalizeConverter. It also shows the total price and the remaining payment, both
 * formatted by CurrencyConverter, above a row of five command buttons. All bindings are by path to
 * the ApartmentViewModel in the data context. The helpers nest: Labelled pairs a localized label
 * from Localized with a converted value from Text, and Action wraps a localized caption in a
 * command button.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using Avalonia.Data.Converters;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;

/// <summary>
/// The side panel of one apartment, built in code in its plainest form: the lot's name, status,
/// price and what is left to pay, with the reservation and sale confirmation dialogs.
/// </summary>
public class ApartmentPage : ReactiveUserControl<ApartmentViewModel>
{
    public ApartmentPage()
    {
        var panel = new StackPanel { Spacing = 8, Margin = new Thickness(16), MinWidth = 320 };
        panel.Children.Add(Text("Name", "Title"));
        panel.Children.Add(Text("Status", "Body", new LocalizeConverter()));
        panel.Children.Add(Labelled("TotalPrice", "TotalPrice"));
        // The label key and the bound path differ here: the Remaining key labels the RestOfPayment
        // value.
        panel.Children.Add(Labelled("Remaining", "RestOfPayment"));

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        actions.Children.Add(Action("Reserve", "ReserveCommand"));
        actions.Children.Add(Action("Confirm", "ConfirmCommand"));
        actions.Children.Add(Action("PaymentAppointments", "ScheduleCommand"));
        actions.Children.Add(Action("Transfer", "TransferCommand"));
        actions.Children.Add(Action("Cancel", "CancelCommand"));
        panel.Children.Add(actions);
        Content = panel;
    }

    /// <summary>
    /// When converter is left at null, the bound value is shown unconverted.
    /// </summary>
    private static TextBlock Text(string path, string cssClass, IValueConverter converter = null)
    {
        var text = new TextBlock { Classes = { cssClass } };
        text.Bind(TextBlock.TextProperty, new Binding(path) { Converter = converter });
        return text;
    }

    private static Control Labelled(string key, string path)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        row.Children.Add(Localized(new TextBlock { Classes = { "Meta" } }, key));
        row.Children.Add(Text(path, "BodyStrong", new CurrencyConverter()));
        return row;
    }

    private static Button Action(string key, string commandPath)
    {
        var button = new Button();
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        button.Content = Localized(new TextBlock(), key);
        return button;
    }

    private static TextBlock Localized(TextBlock text, string key)
    {
        // With no service provider, the extension yields either a binding that follows the
        // language or a string. Any other result leaves the text null.
        var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
        if (value is IBinding binding)
            text.Bind(TextBlock.TextProperty, binding);
        else
            text.Text = value as string;
        return text;
    }
}
