using System;
using System.Threading.Tasks;

namespace CytaVex.Financing;

/// <summary>
/// Late marks and chases for bank files.
/// </summary>
public interface ICreditReminderService
{
    /// <summary>
    /// Runs the reminders for every file that has fallen due.
    /// </summary>
    Task<CreditReminderRunDto> GenerateAsync();

    /// <summary>Closes a file once it is settled.</summary>
    Task CloseIfSettledAsync(Guid fileId);

    /// <summary>Opens the reminder letter for a file.</summary>
    Task OpenReminderLetterAsync(Guid fileId);
}
