/*
 * Plain data holder for a reminder's identifier, title, start time and optional details.
 */
using System;

namespace CytaVex.Agendas;

public sealed class DueReminderDto
{
    public Guid Id { get; set; }

    /// <summary>
    /// Starts as an empty string, not null.
    /// </summary>
    public string Title { get; set; } = string.Empty;

    public DateTime BeginTime { get; set; }

    public string? Location { get; set; }

    public string? ClientName { get; set; }
}
