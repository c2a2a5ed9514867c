/*
 * Mirrors lifecycle events from the module event bus onto party timelines as system-generated
 * interaction entries. The constructor subscribes to every handled event type and keeps the tokens
 * until Dispose releases them. Most handlers act only when the event carries a ClientId, while
 * document events can target a supplier. Each entry's Subject is a localization key rather than
 * display text; PartyInteractionModel translates it because IsSystemGenerated is set. The write
 * itself runs in a background task, and a failure is logged instead of reaching the publisher.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Modularity;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;

namespace CytaVex.Apps.Module.Crm.Services;

/// <summary>
/// Mirrors the system-generated lifecycle events (created, payments, documents, dossier,
/// appointments) onto a client's timeline. It subscribes to events rather than having
/// every feature repeat the same logging code.
/// </summary>
public sealed class TimelineRecorderService : IDisposable
{
    /// <summary>
    /// Holds every subscription token so Dispose can release them all.
    /// </summary>
    private readonly List<IDisposable> _subscriptions = [];

    public TimelineRecorderService(IModuleEventBus eventBus)
    {
        // Client creation is the only handler besides document attachment with no ClientId check,
        // so it always writes an entry.
        _subscriptions.Add(eventBus.Subscribe<ClientCreatedEvent>(e =>
            Record(PartyRef.Client(e.ClientId), InteractionType.Note, subjectKey: "ClientRecordCreated")));

        _subscriptions.Add(eventBus.Subscribe<AssistantActionConfirmedEvent>(e =>
        {
            // Events without a ClientId are skipped silently, and no entry is written.
            if (e.ClientId is { } clientId)
                Record(PartyRef.Client(clientId), InteractionType.Note, subjectKey: "AssistantActionConfirmed",
                    detail: e.Result);
        }));

        _subscriptions.Add(eventBus.Subscribe<PaymentSavedEvent>(e =>
        {
            if (e.ClientId is { } clientId)
                Record(PartyRef.Client(clientId), InteractionType.Note, subjectKey: "PaymentRecorded");
        }));

        _subscriptions.Add(eventBus.Subscribe<PropertyDealChangedEvent>(e =>
        {
            if (e.ClientId is { } clientId)
                Record(PartyRef.Client(clientId), InteractionType.Note, subjectKey: "PropertyDealChanged",
                    detail: $"{e.PropertyName} — {e.Status}");
        }));

        // Any entity type other than "supplier", compared case-insensitively, is recorded against
        // a client with the same EntityId.
        _subscriptions.Add(eventBus.Subscribe<DocumentAttachedEvent>(e =>
            Record(e.EntityType.Equals("supplier", StringComparison.OrdinalIgnoreCase)
                    ? PartyRef.Supplier(e.EntityId)
                    : PartyRef.Client(e.EntityId),
                InteractionType.Document, subjectKey: "DocumentAttached", detail: e.DocumentName)));

        // An appointment is one of the clearest pieces of party history; recording it makes the
        // timeline reflect what actually happened rather than only what somebody typed.
        _subscriptions.Add(eventBus.Subscribe<AppointmentScheduledEvent>(e =>
        {
            // Appointment entries take the appointment's begin time as OccurredAt, so one that
            // lies ahead shows "JustNow" on the timeline.
            if (e.ClientId is { } clientId)
                Record(PartyRef.Client(clientId), InteractionType.Viewing,
                    subjectKey: "AppointmentScheduled", detail: e.Description, occurredAt: e.BeginTime);
        }));

        _subscriptions.Add(eventBus.Subscribe<AppointmentUpdatedEvent>(e =>
        {
            // The Rescheduled flag chooses between two subject keys for the same event type.
            if (e.ClientId is { } clientId)
                Record(PartyRef.Client(clientId), InteractionType.Viewing,
                    subjectKey: e.Rescheduled ? "AppointmentRescheduled" : "AppointmentUpdated",
                    detail: e.Description, occurredAt: e.BeginTime);
        }));

        _subscriptions.Add(eventBus.Subscribe<AppointmentCancelledEvent>(e =>
        {
            if (e.ClientId is { } clientId)
                Record(PartyRef.Client(clientId), InteractionType.Viewing,
                    subjectKey: "AppointmentCancelled", detail: e.Description, occurredAt: e.BeginTime);
        }));

        _subscriptions.Add(eventBus.Subscribe<AppointmentOutcomeEvent>(e =>
        {
            // The key is "Appointment" plus the status name, so each status value needs a matching
            // localization entry for the timeline to show translated text.
            if (e.ClientId is { } clientId)
                Record(PartyRef.Client(clientId), InteractionType.Viewing,
                    subjectKey: $"Appointment{e.Status}", detail: e.Description, occurredAt: e.BeginTime);
        }));
    }

    /// <summary>
    /// Returns at once and discards the task, so callers never wait and entries from quick
    /// successive events may be written in any order. When occurredAt is omitted, the time is taken
    /// when the task runs, not when the event was raised.
    /// </summary>
    private static void Record(PartyRef party, InteractionType type, string subjectKey,
        string? detail = null, DateTime? occurredAt = null)
    {
        // Fire-and-forget: losing a timeline entry must never propagate into the business action
        // that triggered it.
        _ = Task.Run(async () =>
        {
            try
            {
                // A fresh service instance is obtained for every entry.
                var service = ApplicationServiceProvider.CreatePerCallService<IPartyInteractionAppService>();
                // Every entry written here is marked Outbound and system-generated.
                await service.LogAsync(new CreatePartyInteractionDto
                {
                    Party = party,
                    Type = type,
                    Direction = InteractionDirection.Outbound,
                    Subject = subjectKey,
                    Notes = detail,
                    OccurredAt = occurredAt ?? DateTime.Now,
                    IsSystemGenerated = true,
                });
            }
            catch (Exception exception)
            {
                // A failed write is only logged under its subject key; the entry is lost and not
                // retried.
                AppLog.Error(exception, "Could not record {Subject} on the CRM timeline", subjectKey);
            }
        });
    }

    public void Dispose()
    {
        foreach (var subscription in _subscriptions)
            subscription.Dispose();
        // Clearing the list makes a second Dispose do nothing. Background writes already started
        // still run to completion.
        _subscriptions.Clear();
    }
}
