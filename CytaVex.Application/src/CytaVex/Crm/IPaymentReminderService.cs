using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Crm;

/// <summary>
/// Overdue instalments, the reminders recorded for them, and the text sent to a client.
/// </summary>
public interface IPaymentReminderService
{
    /// <summary>Instalments that are past due and still unpaid.</summary>
    Task<List<OverdueInstalmentDto>> GetOverdueAsync();

    /// <summary>Records payment reminders for the overdue instalments.</summary>
    Task<ReminderRunDto> GenerateAsync();

    /// <summary>The reminder message for one client.</summary>
    Task<string> ComposeForClientAsync(Guid clientId);
}
