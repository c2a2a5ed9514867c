/*
 * Converts one email log entry into read-only display strings and flags, all fixed in the
 * constructor.
 */
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Crm;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.EmailSettings;

/// <summary>Ligne du journal.</summary>
public sealed class EmailLogRow
{
    public EmailLogRow(EmailLogEntry entry)
    {
        // Day precedes month and seconds are dropped, so a send at 14:07:59 shows as 14:07.
        When = entry.SentAt.ToString("dd/MM/yyyy HH:mm");
        To = entry.To;
        Subject = entry.Subject;
        Source = entry.Source;
        Succeeded = entry.Succeeded;
        // Status text and brush key follow Succeeded alone, even when an error message is present.
        StatusText = entry.Succeeded ? LanguageLocalizer.Instance["EmailLogSent"] : LanguageLocalizer.Instance["EmailLogFailed"];
        StatusBrushKey = entry.Succeeded ? "GreenBrush" : "RedBrush";
        // A null error becomes empty, and HasError is false for null and empty alike.
        Error = entry.Error ?? string.Empty;
        HasError = !string.IsNullOrEmpty(entry.Error);
    }

    public string When { get; }
    public string To { get; }
    public string Subject { get; }
    public string Source { get; }
    public bool Succeeded { get; }
    public string StatusText { get; }
    public string StatusBrushKey { get; }
    public string Error { get; }
    public bool HasError { get; }
}
