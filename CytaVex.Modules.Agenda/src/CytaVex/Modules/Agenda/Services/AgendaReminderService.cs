using CytaVex.Agendas;
using CytaVex.Agendas.Dtos;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;

namespace CytaVex.Modules.Agenda.Services;

/// <summary>
/// Delivers the user's agenda reminders as native desktop notifications.
/// </summary>
public sealed class AgendaReminderService
{
    private readonly Func<IAgendaAppService> _agendas;
    private readonly Action<string, string> _notify;

    public AgendaReminderService(
        Func<IAgendaAppService> agendas,
        Action<string, string>? notify = null)
    {
        _agendas = agendas;
        _notify = notify ?? ((title, message) =>
            SystemNotificationService.Instance.Notify(title, message));
    }

    /// <summary>
    /// One poll: find due reminders, notify each one, then mark the whole batch
    /// sent. Returns the number of notifications raised.
    /// </summary>
    public async Task<int> TickAsync(DateTime now)
    {
        var service = _agendas();
        var due = await service.GetDueRemindersAsync(now);
        // Skips the mark-sent call when nothing is due.
        if (due.Count == 0) return 0;

        var culture = LanguageLocalizer.Instance;
        foreach (var reminder in due)
        {
            // Only the time of day is shown, formatted with the user's culture; the date is left
            // out.
            var time = reminder.BeginTime.ToString("HH:mm", culture.Culture);
            // Title, client name and location are joined with " · ", leaving out blank parts.
            var lines = new List<string> { reminder.Title };
            if (!string.IsNullOrWhiteSpace(reminder.ClientName))
                lines.Add(reminder.ClientName!);
            if (!string.IsNullOrWhiteSpace(reminder.Location))
                lines.Add(reminder.Location!);

            _notify(string.Format(culture["AgendaReminderTitleFormat"], time),
                    string.Join(" · ", lines));
        }

        // The whole batch is marked sent only after every notification was raised; if one notify
        // call throws, none are marked and all are fetched again next tick, so earlier ones
        // repeat.
        await service.MarkRemindersSentAsync(due.Select(r => r.Id).ToList(), now);
        return due.Count;
    }

    /// <summary>
    /// Starts the background worker: checks due reminders once a minute until
    /// cancelled. The first pass runs immediately.
    /// </summary>
    public void Start(CancellationToken cancellation = default) =>
        _ = Task.Run(async () =>
        {
            // PeriodicTimer does not queue missed ticks, so a slow pass delays the next one rather
            // than overlapping it.
            using var timer = new PeriodicTimer(TimeSpan.FromMinutes(1));
            while (!cancellation.IsCancellationRequested)
            {
                // One failing pass is logged and the loop goes on; only cancellation ends the
                // worker.
                try { await TickAsync(DateTime.Now); }
                catch (Exception ex)
                {
                    AppLog.Error(ex, "Passe des rappels de l'agenda");
                }
                try
                {
                    // Cancellation while waiting either returns false or throws; both end the
                    // loop.
                    if (!await timer.WaitForNextTickAsync(cancellation)) break;
                }
                catch (OperationCanceledException) { break; }
            }
        }, CancellationToken.None);
}
