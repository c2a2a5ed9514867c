/*
 * Holds one agenda entry for the client UI as a reactive object. From copies a server DTO's fields
 * in, and read-only properties derive localized text, time ranges and brush keys from those
 * fields. RefreshStatus changes the status and notifies the properties that depend on it. A static
 * helper converts reminder leads to and from the stored minute counts.
 */
using CytaVex.Agenda;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Carriers;
using CytaVex.Clients.Dtos;
using CytaVex.Enums;
using CytaVex.Projects.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;

namespace CytaVex.Modules.Agenda.Models;

/// <summary>
/// Only the [Reactive] properties raise their own change notifications; computed properties below
/// are notified only where RefreshStatus raises them explicitly.
/// </summary>
public class AgendaModel: ReactiveObject
{
    public Guid Id { get; set; }
    [Reactive] public DateTime BeginTime { get; set; }
    [Reactive] public DateTime EndTime { get; set; }
    [Reactive] public string? Title { get; set; }
    [Reactive] public string? Location { get; set; }
    [Reactive] public CytaVex.Agenda.AgendaStatus Status { get; set; }
    [Reactive] public int? ReminderMinutes { get; set; }
    [Reactive] public string? CarrierName { get; set; }
    [Reactive] public CarrierRef? Carrier { get; set; }
    [Reactive] public string? Description { get; set; }
    [Reactive] public CytaVex.Agenda.AgendaType AgendaType { get; set; }
    [Reactive] public long? CreatorUserId { get; set; }
    [Reactive] public Guid? ProjectId { get; set; }
    [Reactive] public GetProjectDto? Project { get; set; }
    [Reactive] public Guid? ClientId { get; set; }
    [Reactive] public GetClientDto? Client { get; set; }

    [Reactive] public ProjectEntityType? EntityType { get; set; }
    [Reactive] public Guid? EntityId { get; set; }
    [Reactive] public string? EntityName { get; set; }
    [Reactive] public string? AgentName { get; set; }
    // ---- helpers d’affichage ----
    public string DisplayTitle => !string.IsNullOrWhiteSpace(Title) ? Title!
        : !string.IsNullOrWhiteSpace(Description) ? Description!
        : LanguageLocalizer.Instance[AgendaType.ToString()];

    /// <summary>
    /// Shows 24-hour hours and minutes with the date dropped, so an entry crossing midnight shows
    /// an end earlier than its begin.
    /// </summary>
    public string TimeText => $"{BeginTime:HH:mm} – {EndTime:HH:mm}";
    // The calendar card reads these names.
    public DateTime Begin => BeginTime;
    public DateTime End => EndTime;
    public string TimeRangeText => TimeText;
    /// <summary>
    /// Descriptions longer than 120 characters keep their first 120 plus an ellipsis, so the
    /// preview is at most 121 characters; null or shorter text passes through unchanged.
    /// </summary>
    public string? DescriptionPreview => Description is { Length: > 120 } d ? d[..120] + "…" : Description;
    /// <summary>
    /// Short weekday name then day/month, formatted with the localizer's culture rather than the
    /// thread's.
    /// </summary>
    public string DateText => BeginTime.ToString("ddd dd/MM", LanguageLocalizer.Instance.Culture);

    public string TypeText => LanguageLocalizer.Instance[AgendaType.ToString()];
    /// <summary>
    /// The resource key is the enum name with a prefix, e.g. Confirmed gives
    /// "AgendaStatus_Confirmed", whereas TypeText looks up the bare enum name.
    /// </summary>
    public string StatusText => LanguageLocalizer.Instance["AgendaStatus_" + Status];
    /// <summary>
    /// A project name wins over CarrierName; empty when both are null.
    /// </summary>
    public string CarrierText => Project?.Name ?? CarrierName ?? string.Empty;
    public string ClientText => Client?.FullName ?? string.Empty;

    public bool IsCancelled => Status == AgendaStatus.Cancelled;
    /// <summary>
    /// Cancelled is one of the closed states, so IsCancelled true implies IsClosed true.
    /// </summary>
    public bool IsClosed => Status is AgendaStatus.Completed or AgendaStatus.Missed or AgendaStatus.Cancelled;

    /// <summary>
    /// Clé de Brush de statut : bleu confirmé, vert terminé, rouge manqué,
    /// gris annulé, sinon or (en attente).
    /// </summary>
    public string StatusBrushKey => Status switch
    {
        AgendaStatus.Confirmed => "BlueBrush",
        AgendaStatus.Completed => "GreenBrush",
        AgendaStatus.Missed => "RedBrush",
        AgendaStatus.Cancelled => "GrayBrush",
        _ /* Waiting */ => "GoldBrush"
    };

    // ---- mapping depuis un AgendaDto serveur ----
    public static AgendaModel From(CytaVex.Agendas.Dtos.AgendaDto a) => new()
    {
        Id = a.Id,
        BeginTime = a.BeginTime,
        EndTime = a.EndTime,
        Title = a.Title,
        Location = a.Location,
        Status = a.Status,
        ReminderMinutes = a.ReminderMinutes,
        CarrierName = a.CarrierName,
        Carrier = a.EffectiveCarrier,
        Description = a.Description,
        AgendaType = a.AgendaType,
        CreatorUserId = a.CreatorUserId,
        ProjectId = a.ProjectId,
        Project = a.Project,
        ClientId = a.ClientId,
        Client = a.Client,
        EntityType = a.EntityType,
        EntityId = a.EntityId,
    };

    /// <summary>
    /// Setting Status notifies only Status itself; the four derived properties read it and are
    /// raised here, so a new Status-based property must be added to this list.
    /// </summary>
    public void RefreshStatus(CytaVex.Agenda.AgendaStatus status)
    {
        Status = status;
        this.RaisePropertyChanged(nameof(StatusText));
        this.RaisePropertyChanged(nameof(StatusBrushKey));
        this.RaisePropertyChanged(nameof(IsCancelled));
        this.RaisePropertyChanged(nameof(IsClosed));
    }
}

/// <summary>
/// A lead's underlying value is its minute count, which ToMinutes casts directly, with NoReminder
/// mapped to null.
/// </summary>
public static class ReminderLeadExtensions
{
    /// <summary>Minutes persistées (<c>null</c> = pas de rappel).</summary>
    public static int? ToMinutes(this ReminderLead lead)
        => lead == ReminderLead.NoReminder ? null : (int)lead;

    /// <summary>
    /// Délai le plus proche ≤ <paramref name="minutes"/> ;
    /// <c>null</c> ou invalide → <see cref="ReminderLead.NoReminder"/>.
    /// </summary>
    public static ReminderLead FromMinutes(int? minutes)
    {
        // Null, zero and negative minutes all mean no reminder.
        if (minutes is null or <= 0)
            return ReminderLead.NoReminder;

        // If no lead is at most the given minutes, the result stays Before15Minutes rather than
        // NoReminder.
        var best = ReminderLead.Before15Minutes;
        // GetValues returns members sorted by underlying value, so the last match is the largest
        // lead not exceeding minutes; with leads of 15 and 60, an input of 45 yields 15.
        foreach (ReminderLead lead in Enum.GetValues<ReminderLead>())
        {
            if (lead != ReminderLead.NoReminder && (int)lead <= minutes.Value)
                best = lead;
        }
        return best;
    }
}
