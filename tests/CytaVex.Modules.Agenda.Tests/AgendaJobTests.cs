/*
 * Drives the agenda module end to end in headless Avalonia against the program's real services. A
 * shell session starts, the seeded administrator signs in, and view models are created through
 * dependency injection in fresh scopes. Other test classes reuse the helpers SignedInAsync, New
 * and Until through using static. The tests create agendas through the app service. They then
 * check the editor's validation, the list's views and filters, the month grid, the status rules in
 * the detail panel, reminders, the assistant's agenda tools, and two pure helpers.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Agenda;
using CytaVex.Agendas;
using CytaVex.Agendas.Dtos;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Tests;
using CytaVex.Modules.Agenda.Models;
using CytaVex.Modules.Agenda.Services;
using CytaVex.Modules.Agenda.ViewModels;
using CytaVex.Modules.Agenda.Views;

namespace CytaVex.Modules.Agenda.Tests;

/// <summary>Jobs of the agenda, through its view models and services as the program joins them.</summary>
public class AgendaJobTests
{
    /// <summary>
    /// A property, so each access asks the provider for a new per-call service instead of keeping
    /// one instance.
    /// </summary>
    private static IAgendaAppService Agendas => ApplicationServiceProvider.CreatePerCallService<IAgendaAppService>();

    /// <summary>
    /// Static, so the start-up wait happens once per run for every class calling SignedInAsync, not
    /// once per test.
    /// </summary>
    private static bool _settled;

    /// <summary>
    /// The seeded administrator's master page. The first time, the start-up work of the modules
    /// (their OnAppStartedAsync on the root services) is let finish before signing in, as it
    /// shares the root database context with the sign-in.
    /// </summary>
    internal static async Task<CytaVex.Apps.ViewModels.Home.MasterPageViewModel> SignedInAsync()
    {
        await ShellSession.StartAsync();
        if (!_settled)
        {
            // Set before the delay, so a caller that arrives during the wait skips the wait.
            _settled = true;
            await Task.Delay(3000);
        }
        return await SignedIn.MasterAsync();
    }

    /// <summary>A view model with services of a scope of its own, as a page opened on its own gets them.</summary>
    internal static T New<T>(params object[] args) =>
        Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance<T>(
            Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.CreateScope(ShellSession.Services).ServiceProvider, args);

    internal static async Task Until(Func<bool> done)
    {
        // Polls up to 200 times at 25 ms, about five seconds, running UI jobs on each round so
        // dispatcher-posted loading can progress. The final assert fails the test if the condition
        // never held.
        for (var i = 0; i < 200 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(done());
    }

    /// <summary>
    /// Creates the agenda through the app service directly, bypassing the editor: a one-hour
    /// DeskVisit with an optional reminder.
    /// </summary>
    private static async Task<AgendaDto> NewAsync(string title, DateTime begin, int? reminder = null) =>
        await Agendas.CreateAsync(new AgendaDto
        {
            Id = Guid.NewGuid(), Title = title, BeginTime = begin, EndTime = begin.AddHours(1),
            AgendaType = AgendaType.DeskVisit, ReminderMinutes = reminder
        });

    // Add (with the checks of the editor), then the week view lists it and a status moves it on
    [AvaloniaFact]
    public async Task An_appointment_is_added_through_the_editor_listed_in_the_week_and_marked_held()
    {
        var master = await SignedInAsync();
        var editor = New<AddEditAgendaViewModel>();
        editor.Title = "Signature chez le notaire";
        editor.AgendaDate = DateTime.Today;
        editor.AgendaTime = TimeSpan.FromHours(0);
        // The first save fails on the missing type and the second on the missing description,
        // which pins the order of the editor's checks.
        await editor.SaveCommand.Execute();
        Assert.True(editor.IsShowSaveError);
        Assert.Equal(LanguageLocalizer.Instance["AgendaTypeRequired"], editor.SaveErrorText);

        editor.SelectedAgendaType = AgendaType.Other;
        await editor.SaveCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["AgendaDescriptionRequired"], editor.SaveErrorText);

        editor.Description = "Acte de vente, lot B12";
        editor.Reminder = ReminderLead.Before1Hour;
        await editor.SaveCommand.Execute();
        // Compares the error text only when an error is shown, so a failure prints the message
        // rather than a bare false.
        Assert.Equal(string.Empty, editor.IsShowSaveError ? editor.SaveErrorText : string.Empty);
        Assert.True(editor.IsSuccess);

        var list = New<AgendasListViewModel>(master);
        await Until(() => list.IsLoaded);
        var row = Assert.Single(list.Agendas, a => a.Title == "Signature chez le notaire");
        // The lead Before1Hour is stored as 60 reminder minutes.
        Assert.Equal(60, row.ReminderMinutes);
        Assert.Equal(AgendaStatus.Pending, row.Status);

        // The status command takes one string of the form id|Status.
        await list.SetStatusCommand.Execute($"{row.Id}|Completed");
        Assert.Equal(AgendaStatus.Completed, row.Status);
        // Reading the agenda back from the service shows the change was saved, not only applied to
        // the row.
        Assert.Equal(AgendaStatus.Completed, (await Agendas.GetAgendaById(row.Id)).Status);
    }

    // The views and filters of the list
    [AvaloniaFact]
    public async Task The_list_switches_between_day_month_and_list_and_filters_by_type()
    {
        var master = await SignedInAsync();
        await NewAsync("Visite bureau 1", DateTime.Today.AddHours(10));
        var list = New<AgendasListViewModel>(master);
        await Until(() => list.IsLoaded);

        await list.SetViewCommand.Execute("Day");
        Assert.True(list.IsDayView);
        // The day view groups agendas by hour, so the agenda created at 10:00 sits in the row
        // whose Hour is 10.
        Assert.Contains(list.DayRows, r => r.Hour == 10 && r.Items.Any(a => a.Title == "Visite bureau 1"));

        await list.SetViewCommand.Execute("Month");
        // Six weeks of seven days give 42 cells.
        Assert.Equal(42, list.MonthCells.Count);
        Assert.Contains(list.MonthCells.Single(c => c.Date == DateTime.Today).All, a => a.Title == "Visite bureau 1");

        list.TypeFilter = AgendaType.Payment;
        await list.ApplyFiltersCommand.Execute();
        // Only the type filter is set, so one filter counts as active, and a Payment filter hides
        // the DeskVisit agenda.
        Assert.Equal(1, list.ActiveFilterCount);
        Assert.DoesNotContain(list.Agendas, a => a.Title == "Visite bureau 1");
        await list.ResetFiltersCommand.Execute();
        Assert.Contains(list.Agendas, a => a.Title == "Visite bureau 1");
    }

    // The month grid runs six weeks from a Monday; its last days after the month show their agendas too
    [AvaloniaFact]
    public async Task The_month_grid_shows_an_appointment_on_its_last_day_in_the_next_month()
    {
        var master = await SignedInAsync();
        // February 2026 starts on a Sunday: its grid runs from 26 January to 8 March.
        await NewAsync("Visite fin de grille", new DateTime(2026, 3, 8, 10, 0, 0));
        var list = New<AgendasListViewModel>(master);
        await Until(() => list.IsLoaded);

        list.Anchor = new DateTime(2026, 2, 10);
        await list.SetViewCommand.Execute("Month");
        // Refresh runs after the anchor moves and the view switches, so the cells hold data for
        // the grid of the new month.
        await list.RefreshCommand.Execute();
        // Index 41 is the last of the 42 cells.
        var last = list.MonthCells[41];
        Assert.Equal(new DateTime(2026, 3, 8), last.Date);
        Assert.Contains(last.All, a => a.Title == "Visite fin de grille");
    }

    // The page opens on its view model in every view
    [AvaloniaFact]
    public async Task The_agenda_page_and_the_editor_open_in_a_window()
    {
        var master = await SignedInAsync();
        await NewAsync("Visite affichée", DateTime.Today.AddHours(11));
        var list = New<AgendasListViewModel>(master);
        var page = new AgendasListPage { DataContext = list, ViewModel = list };
        var window = new Window { Content = page, Width = 1200, Height = 800 };
        window.Show();
        await Until(() => list.IsLoaded);
        foreach (var mode in new[] { "Day", "Month", "List", "Week" })
        {
            await list.SetViewCommand.Execute(mode);
            Dispatcher.UIThread.RunJobs();
        }
        // After all four views have been shown, the named calendar control is still found in the
        // page.
        Assert.NotNull(page.FindControl<SatialInterfaces.Controls.Calendar.CalendarControl>("AgendaCalendarControl"));

        var editor = New<AddEditAgendaViewModel>();
        // Swapping the window's content lays out the editor view; the test passes if that
        // completes without an exception.
        window.Content = new AddEditAgendaView { DataContext = editor, ViewModel = editor };
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // The detail panel moves an appointment through its statuses, within the rules
    [AvaloniaFact]
    public async Task The_detail_refuses_to_close_a_future_appointment_and_reopens_a_cancelled_one()
    {
        await SignedInAsync();
        // Two days ahead, so marking it Completed is refused with AgendaNotYetHappened and the
        // status stays Pending.
        var dto = await NewAsync("Visite future", DateTime.Today.AddDays(2).AddHours(10));
        var detail = New<AgendaViewModel>(AgendaModel.From(dto));
        await Until(() => detail.IsLoaded);
        Assert.True(detail.CanCancel || detail.Agenda.Status == AgendaStatus.Pending);
        Assert.False(detail.CanClose);

        await detail.SetStatusCommand.Execute("Completed");
        Assert.Equal(LanguageLocalizer.Instance["AgendaNotYetHappened"], detail.StatusError);
        Assert.Equal(AgendaStatus.Pending, detail.Agenda.Status);

        await detail.SetStatusCommand.Execute("Cancelled");
        Assert.True(detail.CanReopen);
        // A cancelled agenda cannot go straight to Confirmed. Going back to Pending first clears
        // the status error, and the new status is saved.
        await detail.SetStatusCommand.Execute("Confirmed");
        Assert.Equal(LanguageLocalizer.Instance["AgendaCancelledReopenFirst"], detail.StatusError);
        await detail.SetStatusCommand.Execute("Pending");
        Assert.False(detail.HasStatusError);
        Assert.Equal(AgendaStatus.Pending, (await Agendas.GetAgendaById(dto.Id)).Status);

        var window = new Window { Content = new AgendaView { DataContext = detail, ViewModel = detail } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // Due reminders notify once, then are marked sent
    [AvaloniaFact]
    public async Task A_due_reminder_notifies_once()
    {
        await SignedInAsync();
        // Starts in 10 minutes with a 15-minute reminder, so the reminder time has already passed
        // and the first tick finds it due.
        var begin = DateTime.Now.AddMinutes(10);
        await NewAsync("Rappel client Dupont", begin, reminder: 15);
        var notes = new List<(string Title, string Text)>();
        // The service gets a factory for the app service and a callback that records each
        // notification's title and text.
        var reminders = new AgendaReminderService(() => Agendas, (title, text) => notes.Add((title, text)));

        // The tick returns how many reminders it notified; the count must include at least this
        // one.
        Assert.True(await reminders.TickAsync(DateTime.Now) >= 1);
        Assert.Contains(notes, n => n.Text.Contains("Rappel client Dupont"));
        notes.Clear();
        // A second tick must not notify the agenda again, since the first tick marked its reminder
        // as sent.
        await reminders.TickAsync(DateTime.Now);
        Assert.DoesNotContain(notes, n => n.Text.Contains("Rappel client Dupont"));
    }

    // The assistant's agenda tools through the program's toolbox
    [AvaloniaFact]
    public async Task The_assistant_reads_the_day_and_proposes_an_appointment_only_on_confirmation()
    {
        await SignedInAsync();
        await NewAsync("Point chantier IA", DateTime.Today.AddHours(9));
        var toolbox = ApplicationServiceProvider.ResolveService<AiToolbox>();

        // Tools are called by name with string arguments; agenda_du_jour returns rows that begin
        // with the start time, so 09:00 matches the agenda created at nine.
        var day = await toolbox.CallAsync("agenda_du_jour", new Dictionary<string, string>());
        Assert.Contains(day.Rows, r => r.StartsWith("09:00"));

        // A vague request yields no Action, so nothing can be created from it.
        var vague = await toolbox.CallAsync("proposer_rendez_vous", new Dictionary<string, string> { ["parametres"] = "bientôt" });
        Assert.Null(vague.Action);

        var proposal = await toolbox.CallAsync("proposer_rendez_vous",
            new Dictionary<string, string> { ["parametres"] = "demain 14h visite du lot A3" });
        Assert.NotNull(proposal.Action);
        var tomorrow = DateTime.Today.AddDays(1);
        // The proposal has created nothing yet. Only ExecuteAsync creates the agenda, for tomorrow
        // at 14:00 with the parsed description.
        Assert.DoesNotContain(await Agendas.GetAgendasByDateRange(tomorrow, tomorrow.AddDays(1)), a => a.Description == "visite du lot A3");
        await proposal.Action!.ExecuteAsync();
        var created = Assert.Single(await Agendas.GetAgendasByDateRange(tomorrow, tomorrow.AddDays(1)), a => a.Description == "visite du lot A3");
        Assert.Equal(tomorrow.AddHours(14), created.BeginTime);
    }

    [Fact]
    public void A_reminder_lead_round_trips_its_minutes_and_rounds_down_between_leads()
    {
        // Null and 0 map to NoReminder. 90 falls between leads and gives Before1Hour, and 5, under
        // the smallest lead, still gives Before15Minutes.
        Assert.Null(ReminderLead.NoReminder.ToMinutes());
        Assert.Equal(60, ReminderLead.Before1Hour.ToMinutes());
        Assert.Equal(ReminderLead.NoReminder, ReminderLeadExtensions.FromMinutes(null));
        Assert.Equal(ReminderLead.NoReminder, ReminderLeadExtensions.FromMinutes(0));
        Assert.Equal(ReminderLead.Before1Hour, ReminderLeadExtensions.FromMinutes(90));
        Assert.Equal(ReminderLead.Before15Minutes, ReminderLeadExtensions.FromMinutes(5));
    }

    [Fact]
    public void A_month_cell_shows_three_appointments_and_counts_the_rest()
    {
        var items = Enumerable.Range(0, 5).Select(i => new AgendaModel { Title = "R" + i }).ToList();
        // Five agendas: three are shown and the remaining two become the HiddenText +2. IsToday
        // holds because the cell's date is DateTime.Today.
        var cell = new MonthDayCell(DateTime.Today, true, items);
        Assert.Equal(3, cell.Items.Count());
        Assert.True(cell.HasHidden);
        Assert.Equal("+2", cell.HiddenText);
        Assert.True(cell.IsToday);
    }
}
