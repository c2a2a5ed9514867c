using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Formatting;

namespace CytaVex.Apps.MVVM.Tests.Core;

/// <summary>
/// A list is exported as a French spreadsheet reads it: ';' between fields, quoted where needed,
/// decimal commas and day-first dates.
/// </summary>
public class CsvExporterTests
{
    [AvaloniaFact]
    public async Task A_list_is_written_with_its_headers_and_one_line_a_row()
    {
        LanguageLocalizer.Instance.LoadLanguage("en");
        var writer = new StringWriter();

        await CsvExporter.WriteAsync(writer, ["Client", "Amount", "Due", "Paid"],
        [
            new object[] { "Benali; Karim", 1234.5m, new DateTime(2026, 9, 10), true },
            new object[] { "Say \"hello\"", null, null, false }
        ]);

        var lines = writer.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        var amount = 1234.5m.ToString(null, FrenchTypography.French);
        Assert.Equal(
        [
            "Client;Amount;Due;Paid",
            $"\"Benali; Karim\";{amount};10/09/2026;Yes",
            "\"Say \"\"hello\"\"\";;;No"
        ], lines);
    }
}
