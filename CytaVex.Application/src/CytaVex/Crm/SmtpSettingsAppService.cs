/*
 * Lets the settings page read, edit and test the single SMTP settings row, and browse the sending
 * log. GetAsync returns the row without its password. SaveAsync creates the row on first use,
 * normalizes the input and clears the verification date whenever the server or account changes.
 * SendTestAsync sends a test mail through IEmailTransport and, if it goes through, stamps the row
 * as verified. This service and the transport both read the row with the lowest Id, so they agree
 * on which row is in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Domain;
using CytaVex.Security;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Crm;
/// <summary>What the settings page may see of the single SmtpSettings row.</summary>
public sealed class SmtpSettingsDto
{
    public string Host { get; set; } = string.Empty;

    public int Port { get; set; } = 587;

    public SmtpSecurity Security { get; set; } = SmtpSecurity.StartTls;

    public string UserName { get; set; } = string.Empty;

    /// <summary>Always empty on the way out ; only ever written on the way in.</summary>
    public string Password { get; set; } = string.Empty;

    /// <summary>
    /// Tells the page that a password is stored without returning it; it is true when the stored
    /// protected value is non-empty.
    /// </summary>
    public bool HasPassword { get; set; }

    public string FromAddress { get; set; } = string.Empty;

    public string FromName { get; set; } = string.Empty;

    /// <summary>Set by the last successful test. Null = never verified.</summary>
    public DateTime? VerifiedAt { get; set; }

    public int ConsecutiveFailures { get; set; }
}

public class SmtpSettingsAppService : AppServiceBase, ISmtpSettingsAppService
{
    private readonly IRepository<SmtpSettings, Guid> _settings;
    private readonly IRepository<EmailLogEntry, Guid> _log;
    private readonly IEmailTransport _transport;
    private readonly IUnitOfWork _unitOfWork;

    public SmtpSettingsAppService(
        IRepository<SmtpSettings, Guid> settings,
        IRepository<EmailLogEntry, Guid> log,
        IEmailTransport transport,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _settings = settings;
        _log = log;
        _transport = transport;
        _unitOfWork = unitOfWork;
    }

    public async Task<SmtpSettingsDto> GetAsync()
    {
        var row = await CurrentAsync();
        // With no row yet, the page gets the defaults: a blank host, port 587 and StartTls.
        return row is null
            ? new SmtpSettingsDto()
            : new SmtpSettingsDto
            {
                Host = row.Host,
                Port = row.Port,
                Security = row.Security,
                UserName = row.UserName,
                Password = string.Empty,
                HasPassword = !string.IsNullOrEmpty(row.ProtectedPassword),
                FromAddress = row.FromAddress,
                FromName = row.FromName,
                VerifiedAt = row.VerifiedAt,
                ConsecutiveFailures = row.ConsecutiveFailures
            };
    }

    public async Task SaveAsync(SmtpSettingsDto input)
    {
        var row = await CurrentAsync();
        // The first save creates the row for the current company; later saves edit it in place.
        if (row is null)
        {
            row = new SmtpSettings { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId };
            await _settings.InsertAsync(row);
        }

        // Compares the normalized input with the stored values. Surrounding spaces, or a port of 0
        // (saved as 587) against a stored 587, therefore count as no change. FromName is not
        // compared, so renaming the sender keeps the verification.
        var serverChanged = row.Host != (input.Host?.Trim() ?? string.Empty)
            || row.Port != (input.Port <= 0 ? 587 : input.Port)
            || row.Security != input.Security
            || row.UserName != (input.UserName?.Trim() ?? string.Empty)
            || row.FromAddress != (input.FromAddress?.Trim() ?? string.Empty)
            // A new password is new credentials to verify.
            || !string.IsNullOrEmpty(input.Password);

        // This normalization must match the comparison above, or an unchanged save would reset the
        // verification.
        row.Host = input.Host?.Trim() ?? string.Empty;
        row.Port = input.Port <= 0 ? 587 : input.Port;
        row.Security = input.Security;
        row.UserName = input.UserName?.Trim() ?? string.Empty;
        row.FromAddress = input.FromAddress?.Trim() ?? string.Empty;
        row.FromName = input.FromName?.Trim() ?? string.Empty;

        // A blank password keeps the stored one, so sending back GetAsync's always-empty Password
        // does not erase it.
        if (!string.IsNullOrEmpty(input.Password))
        {
            row.ProtectedPassword = SharedSecretProtector.Protect(input.Password, row.CompanyId);
        }

        // Once the date is cleared, the transport refuses every non-test send until a test
        // succeeds again.
        if (serverChanged)
        {
            // A different server or account is a different thing to verify.
            row.VerifiedAt = null;
        }
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task SendTestAsync(string toAddress)
    {
        if (string.IsNullOrWhiteSpace(toAddress))
        {
            throw new AppException("SmtpTestAddressRequired");
        }
        if (!await _transport.IsConfiguredAsync())
        {
            throw new AppException("SmtpNotConfigured");
        }

        // The row is loaded here so that the verification date can be set on it after the send.
        var row = await CurrentAsync() ?? throw new AppException("SmtpNotConfigured");
        // The "test" source lets this send through before verification. If the send throws, the
        // method exits before the row is stamped, so VerifiedAt stays null.
        await _transport.SendAsync(new EmailMessage(
            toAddress.Trim(),
            string.Empty,
            "CytaVex — test de configuration",
            "Ce message confirme que le serveur d'envoi est correctement configuré.",
            null),
            source: "test");

        row.VerifiedAt = DateTime.Now;
        row.ConsecutiveFailures = 0;
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<List<EmailLogEntry>> GetLogAsync(int take = 50)
    {
        // Returns at most take entries, newest first, with 50 by default.
        return await _log.GetAll().AsNoTracking()
            .OrderByDescending(e => e.SentAt)
            .Take(take)
            .ToListAsync();
    }

    public async Task<PagedResultDto<EmailLogEntry>> GetLogPagedAsync(int skipCount, int maxResultCount)
    {
        var query = _log.GetAll().AsNoTracking();
        // Counted on the unpaged query, so the total covers the whole log.
        var total = await query.CountAsync();
        // Ordering by Id after SentAt keeps entries with the same time in a fixed order, so pages
        // neither repeat nor skip them.
        var items = await query
            .OrderByDescending(entry => entry.SentAt)
            .ThenBy(entry => entry.Id)
            .Skip(skipCount)
            .Take(maxResultCount)
            .ToListAsync();
        return new PagedResultDto<EmailLogEntry>(total, items);
    }

    /// <summary>
    /// Uses the same lowest-Id rule as the transport, so both read the same row.
    /// </summary>
    private Task<SmtpSettings?> CurrentAsync()
        => _settings.GetAll().OrderBy(s => s.Id).FirstOrDefaultAsync();
}
