using System;
using System.Globalization;
using Avalonia.Data.Converters;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Cashiers.Dtos;

namespace CytaVex.Modules.Cashier.Converters;

public sealed class RemovalNoteConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null, a live entry or any other type yields no note, so its row shows no tooltip.
        if (value is not GetCashierDto dto || !dto.IsRemoved)
            return null;

        var lang = LanguageLocalizer.Instance;

        if (dto.DeletionTime is not { } dt)
            return lang["Removed"];   // fallback: just "Removed" without date

        // The time is converted to local time first. The pattern gives a day without a leading
        // zero, the full month name and a four-digit year in the user's language.
        var date = dt.ToLocalTime().ToString("d MMMM yyyy", lang.Culture);

        // RemovedOnFormat takes the date as {0}. RemovedByOnFormat takes the name as {0} and the
        // date as {1}.
        return string.IsNullOrWhiteSpace(dto.DeletedByName)
            ? string.Format(lang["RemovedOnFormat"], date)
            : string.Format(lang["RemovedByOnFormat"], dto.DeletedByName, date);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
