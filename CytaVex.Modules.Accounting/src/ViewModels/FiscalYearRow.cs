/*
 * Presents one fiscal year as a fixed, read-only row; whether it can be closed, its localized
 * label and its brush key all derive from the closed flag.
 */
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Modules.Accounting.ViewModels;

public sealed class FiscalYearRow
{
    public FiscalYearRow(int year, bool isClosed)
    {
        Year = year;
        IsClosed = isClosed;
    }

    public int Year { get; }
    public bool IsClosed { get; }

    public bool CanClose => !IsClosed;

    public string StatusLabel => LanguageLocalizer.Instance[IsClosed ? "YearClosed" : "YearOpen"];

    /// <summary>
    /// Returns a resource key, not a brush.
    /// </summary>
    public string AccentBrushKey => IsClosed ? "GrayBrush" : "GreenBrush";
}
