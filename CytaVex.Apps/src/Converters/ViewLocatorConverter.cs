using System;
using System.Globalization;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using CytaVex.Apps.MVVM.Services.Logging;
using ReactiveUI;

namespace CytaVex.Apps.Converters;

/// <summary>
/// Translates a child view model into the view it resolves to via
/// <see cref="ViewLocator"/>.
///
/// Returns <c>null</c> when the value is null. When the resolved view
/// is not a <c>Control</c>, or resolving throws, a readable placeholder
/// is returned instead of an empty panel.
/// </summary>
public class ViewLocatorConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
        // A null value yields no content instead of the placeholder, so unset content stays empty.
        if (value == null)
        {
            return null;
        }

        try
        {
            var contentControl = new ViewLocator().ResolveView<object>(value, null);

            // Only a Control can be hosted. Anything else, including a null result, gets the
            // placeholder.
            if (contentControl is Control control)
            {
                return control;
            }

            // This path shows the resolved type name, or "null", but writes no log entry. Only the
            // exception path logs.
            return Failure(value, $"La vue résolue ({contentControl?.GetType().FullName ?? "null"}) n'est pas un Control.");
        }
        catch (Exception ex)
        {
            // Logged before the placeholder is built, naming the view-model type.
            AppLog.Error(ex, "Aucune vue pour le view-model {ViewModel} — le panneau serait resté vide",
                         value.GetType().FullName);

            // The exception message is shown on screen as the detail line.
            return Failure(value, ex.Message);
        }
    }

    /// <summary>
    /// Renders a readable placeholder naming the view model and the
    /// failure detail, instead of an empty panel.
    /// </summary>
    private static Control Failure(object viewModel, string detail)
    {
        // Heading, view-model short name and detail, each smaller and fainter than the one before.
        var panel = new StackPanel { Spacing = 8 };
        panel.Children.Add(new TextBlock
        {
            Text = "Cet écran n'a pas pu s'ouvrir.",
            FontSize = 15,
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(new TextBlock
        {
            Text = viewModel.GetType().Name,
            FontSize = 13,
            Opacity = 0.75,
            TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(new TextBlock
        {
            Text = detail,
            FontSize = 12,
            Opacity = 0.6,
            TextWrapping = TextWrapping.Wrap
        });

        // Padding of 24 on every side, centred vertically in the host.
        return new Border
        {
            Padding = new Thickness(24),
            VerticalAlignment = VerticalAlignment.Center,
            Child = panel
        };
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
        // One-way only: binding back to the source throws.
        throw new NotSupportedException();
    }
}
