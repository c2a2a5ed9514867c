using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Domain;

namespace CytaVex.Crm;

/// <summary>The SMTP settings, plus the email activity log.</summary>
public interface ISmtpSettingsAppService
{
    /// <summary>
    /// The SMTP settings; the email log lives on the same service.
    /// </summary>
    Task<SmtpSettingsDto> GetAsync();

    Task SaveAsync(SmtpSettingsDto input);

    /// <summary>The most recent email activity.</summary>
    Task<List<EmailLogEntry>> GetLogAsync(int take = 50);

    /// <summary>
    /// Log page addressed by skipCount and maxResultCount rather than a page number.
    /// </summary>
    Task<PagedResultDto<EmailLogEntry>> GetLogPagedAsync(int skipCount, int maxResultCount);

    /// <summary>Sends a test email to <paramref name="toAddress"/>.</summary>
    Task SendTestAsync(string toAddress);
}
