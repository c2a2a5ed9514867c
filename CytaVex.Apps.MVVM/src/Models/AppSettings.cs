namespace CytaVex.Apps.MVVM.Models;

/// <summary>
/// The settings of one Windows user on this machine, kept as JSON by
/// <see cref="Services.Data.AppSettingsManager"/>. A missing value reads as its default here.
/// </summary>
public class AppSettings
{
    // Sign-in remembered with "Remember me".
    public string Username { get; set; }
    public string Password { get; set; }
    public bool RememberMe { get; set; }

    /// <summary>Two-letter code of the interface language; empty means not chosen yet.</summary>
    public string Language { get; set; }

    /// <summary>Name of the applied theme; empty means the default theme.</summary>
    public string Theme { get; set; }

    public Guid? DefaultCompanyId { get; set; }

    // Sidebar of the main window.
    public bool SidebarCollapsed { get; set; }
    public bool SidebarFavoritesCollapsed { get; set; }
    public bool SidebarRecentsCollapsed { get; set; }
    public List<string> SidebarCollapsedCategories { get; set; } = [];

    /// <summary>Days ahead in which a cheque of the portfolio is flagged.</summary>
    public int ChequePortfolioReminderDays { get; set; } = 7;

    // Agenda day view.
    public int AgendaDayStartHour { get; set; } = 8;
    public int AgendaDayEndHour { get; set; } = 20;

    // Automatic database backup.
    public bool AutoBackupEnabled { get; set; }
    public int AutoBackupEveryDays { get; set; } = 1;

    // Daily jobs run at start-up: the date of their last run.
    public DateTime? ReservationExpiryLastRun { get; set; }
    public DateTime? CreditRemindersLastRun { get; set; }
    public DateTime? AiLeadScoringLastRun { get; set; }

    // Assistant.
    public bool AiLeadScoringEnabled { get; set; }
    public int AiListingMaxLength { get; set; } = 1500;
    public bool AiLocalEnabled { get; set; }
    public string AiLocalBaseUrl { get; set; }
    public string AiLocalModel { get; set; }
    public string AiLocalEmbeddingModel { get; set; }
    public string AiLocalVisionModel { get; set; }
}
