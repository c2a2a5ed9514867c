using System.Globalization;
using System.Text;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Exports;
using CytaVex.Formatting;

namespace CytaVex.Apps.MVVM.Services.Export;

/// <summary>
/// Saves a list as a CSV file where the user chooses, in the form a French spreadsheet opens as is:
/// UTF-8 with a byte order mark, ';' between fields, decimal commas and dd/MM/yyyy dates.
/// </summary>
public static class CsvExporter
{
    public const char Separator = ';';

    /// <summary>
    /// Asks where to save, then writes the file. False when the user cancels or no window can
    /// show the dialog.
    /// </summary>
    public static async Task<bool> ExportAsync(string fileName, IEnumerable<string> headers, IEnumerable<IEnumerable<object>> rows)
    {
        var topLevel = TopLevel.GetTopLevel(
            (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
        if (topLevel is null) return false;

        var suggested = fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) ? fileName : fileName + ".csv";
        var file = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = suggested,
            DefaultExtension = "csv",
            FileTypeChoices = [new FilePickerFileType("CSV") { Patterns = ["*.csv"] }]
        });
        if (file is null) return false;

        await using var stream = await file.OpenWriteAsync();
        await using var writer = new StreamWriter(stream, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
        await WriteAsync(writer, headers, rows);
        return true;
    }

    /// <summary>
    /// An export built by a module's export provider: its columns' labels head the file.
    /// </summary>
    public static Task<bool> ExportAsync(ExportTable table, string fileName) =>
        ExportAsync(fileName,
            table.Dataset.Columns.Select(column => LanguageLocalizer.Instance[column.LabelKey]),
            table.Rows);

    public static async Task WriteAsync(TextWriter writer, IEnumerable<string> headers, IEnumerable<IEnumerable<object>> rows)
    {
        await writer.WriteLineAsync(Line(headers ?? []));
        foreach (var row in rows ?? [])
            await writer.WriteLineAsync(Line(row.Select(Text)));
    }

    private static string Line(IEnumerable<string> fields) =>
        string.Join(Separator, fields.Select(Quote));

    /// <summary>
    /// A field holding the separator, a quote or a line break is quoted, its quotes doubled.
    /// </summary>
    private static string Quote(string field)
    {
        field ??= string.Empty;
        return field.IndexOfAny([Separator, '"', '\n', '\r']) < 0
            ? field
            : "\"" + field.Replace("\"", "\"\"") + "\"";
    }

    private static string Text(object value) => value switch
    {
        null => string.Empty,
        DateTime { TimeOfDay.Ticks: 0 } date => date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
        DateTime dateTime => dateTime.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture),
        DateOnly date => date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
        bool flag => flag ? LanguageLocalizer.Instance["Yes"] : LanguageLocalizer.Instance["No"],
        IFormattable formattable => formattable.ToString(null, FrenchTypography.French),
        _ => value.ToString()
    };
}
