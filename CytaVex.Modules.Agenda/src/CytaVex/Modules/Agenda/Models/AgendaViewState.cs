using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaVex.Modules.Agenda.Models;

/// <summary>The four ways the agenda page shows the appointments.</summary>
public enum AgendaViewMode
{
    Day,
    Week,
    Month,
    List
}

/// <summary>
/// How long before an appointment its reminder is due. Each value is its number of minutes, which
/// is what ToMinutes stores and FromMinutes reads back.
/// </summary>
public enum ReminderLead
{
    NoReminder = 0,
    Before15Minutes = 15,
    Before30Minutes = 30,
    Before1Hour = 60,
    Before2Hours = 120,
    Before1Day = 1440
}

/// <summary>One hour line of the day view with the appointments starting in that hour.</summary>
public class DayHourRow
{
    public DayHourRow(int hour, List<AgendaModel> items)
    {
        Hour = hour;
        Items = items;
    }

    public int Hour { get; }
    public string HourText => $"{Hour:00}:00";
    public List<AgendaModel> Items { get; }
    public bool HasItems => Items.Count > 0;
}

/// <summary>One day cell of the month grid; it shows the first few appointments and counts the rest.</summary>
public class MonthDayCell
{
    public const int MaxShown = 3;

    public MonthDayCell(DateTime date, bool isCurrentMonth, IReadOnlyList<AgendaModel> all)
    {
        Date = date;
        IsCurrentMonth = isCurrentMonth;
        All = all;
    }

    public DateTime Date { get; }
    public bool IsCurrentMonth { get; }
    public IReadOnlyList<AgendaModel> All { get; }
    public bool IsToday => Date.Date == DateTime.Today;
    public int DayNumber => Date.Day;
    public IEnumerable<AgendaModel> Items => All.Take(MaxShown);
    public bool HasHidden => All.Count > MaxShown;
    public string HiddenText => HasHidden ? $"+{All.Count - MaxShown}" : string.Empty;
}
