/*
 * Turns an agenda Status into an Avalonia color for one-way bindings, through a shared instance
 * that markup can reference.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using cytaVex.Modules.Agenda.Models;
using System.Globalization;

namespace cytaVex.Modules.Agenda.Converters
{
    public class ColorConverter : IValueConverter
    {
        /// <summary>
        /// The converter holds no state, so one instance can serve every binding.
        /// </summary>
        public static readonly ColorConverter Instance = new ColorConverter();

        public object? Convert(
            object? value, 
            Type? targetType, 
            object? parameter, 
            CultureInfo? culture)
        {
            // Null or any non-Status value gives Transparent instead of an error, and Status.None
            // does too through the default arm.
            if (value is not Status status)
            {
                return Colors.Transparent;
            }

            return status switch
            {
                Status.Information => Colors.Green,
                Status.Warning => Colors.Orange,
                Status.Error => Colors.Red,
                _ => Colors.Transparent
            };
        }

        public object? ConvertBack(
            object? value, 
            Type? targetType, 
            object? parameter, 
            CultureInfo? culture)
        {
            // Converting back is unsupported, so a two-way binding would throw here.
            throw new NotImplementedException();
        }
    }
}
