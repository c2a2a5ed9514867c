namespace CytaVex.Rag;

/// <summary>What a stored file's name says about the way its text is read.</summary>
public static class TextExtraction
{
    private static readonly string[] Spreadsheets = [".xls", ".xlsx", ".xlsm", ".ods", ".csv"];

    /// <summary>A Word 97-2003 binary document (.doc), read by <see cref="DocumentParsersExtra.ParseLegacyWord"/>.</summary>
    public static bool IsLegacyWord(string? fileName)
        => string.Equals(System.IO.Path.GetExtension(fileName ?? string.Empty), ".doc", StringComparison.OrdinalIgnoreCase);

    /// <summary>A workbook or a comma-separated sheet: its text is rows and cells.</summary>
    public static bool IsSpreadsheet(string? fileName)
        => Spreadsheets.Contains(System.IO.Path.GetExtension(fileName ?? string.Empty), StringComparer.OrdinalIgnoreCase);
}
