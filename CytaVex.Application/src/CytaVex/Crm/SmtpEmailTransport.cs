/*
 * Sends plain-text mail through the SMTP server described by the settings row with the lowest Id,
 * and writes one log entry for each attempt. SendAsync loads that row and refuses anything but a
 * test send until the row has been verified. It then delivers through DeliverAsync and calls
 * RecordAsync whether the send succeeds or fails; a failure is recorded first and then rethrown.
 * RecordAsync also keeps the row's consecutive-failure counter and saves both changes together.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using CytaVex.Domain;
using CytaVex.Security;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Crm;

public class SmtpEmailTransport : IEmailTransport
{
    private readonly IRepository<SmtpSettings, Guid> _settings;
    private readonly IRepository<EmailLogEntry, Guid> _log;
    private readonly IUnitOfWork _unitOfWork;

    public SmtpEmailTransport(
        IRepository<SmtpSettings, Guid> settings,
        IRepository<EmailLogEntry, Guid> log,
        IUnitOfWork unitOfWork)
    {
        _settings = settings;
        _log = log;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> IsConfiguredAsync()
    {
        var settings = await CurrentAsync();
        // A row with a blank Host counts as not configured; verification is not checked here.
        return settings is not null && !string.IsNullOrWhiteSpace(settings.Host);
    }

    /// <summary>
    /// Any source other than "test" needs a verified row, so this overload never gets through
    /// before verification.
    /// </summary>
    public Task SendAsync(EmailMessage message) => SendAsync(message, "message");

    public async Task SendAsync(EmailMessage message, string source)
    {
        var settings = await CurrentAsync()
            ?? throw new AppException("SmtpNotConfigured");
        // Only the test send may go through before the server is verified.
        if (settings.VerifiedAt is null && source != "test")
        {
            throw new AppException("SmtpNotVerified");
        }
        try
        {
            await DeliverAsync(settings, message);
            await RecordAsync(message, source, settings, null);
        }
        catch (Exception exception)
        {
            // The failure is logged with the exception text and the counter is raised, then the
            // original exception is rethrown to the caller.
            await RecordAsync(message, source, settings, exception.Message);
            throw;
        }
    }

    private static async Task DeliverAsync(SmtpSettings settings, EmailMessage message)
    {
        using var mail = new MailMessage
        {
            From = new MailAddress(settings.FromAddress, string.IsNullOrWhiteSpace(settings.FromName) ? settings.FromAddress : settings.FromName),
            Subject = message.Subject,
            Body = message.Body,
            IsBodyHtml = false
        };
        mail.To.Add(string.IsNullOrWhiteSpace(message.ToName)
            ? new MailAddress(message.To)
            : new MailAddress(message.To, message.ToName));
        // A null list means no attachments. A missing file throws here, before any connection is
        // made, and SendAsync logs it as a failed attempt.
        foreach (var attachment in message.AttachmentPaths ?? Array.Empty<string>())
        {
            if (!File.Exists(attachment))
            {
                throw new AppException("Pièce jointe introuvable : " + attachment);
            }
            mail.Attachments.Add(new Attachment(attachment));
        }

        // Any security mode other than None turns SSL on.
        using var client = new SmtpClient(settings.Host, settings.Port)
        {
            EnableSsl = settings.Security != SmtpSecurity.None
        };
        var password = SharedSecretProtector.Unprotect(
            settings.ProtectedPassword, settings.CompanyId);
        // Credentials are attached only when a user name is set; a password that unprotects to
        // null is sent as empty.
        if (!string.IsNullOrWhiteSpace(settings.UserName))
        {
            client.Credentials = new NetworkCredential(settings.UserName, password ?? string.Empty);
        }
        await client.SendMailAsync(mail);
    }

    private async Task RecordAsync(EmailMessage message, string source, SmtpSettings settings, string? error)
    {
        await _log.InsertAsync(new EmailLogEntry
        {
            Id = Guid.NewGuid(),
            CompanyId = settings.CompanyId,
            SentAt = DateTime.Now,
            To = message.To,
            Subject = message.Subject,
            Succeeded = error is null,
            Error = error,
            Source = source
        });
        // Success resets the counter and each failure adds one, so two earlier failures followed
        // by a new one give 3.
        settings.ConsecutiveFailures = error is null ? 0 : settings.ConsecutiveFailures + 1;
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// The lowest Id wins, so the same row is picked every time even if several exist.
    /// </summary>
    private Task<SmtpSettings?> CurrentAsync()
        => _settings.GetAll().OrderBy(s => s.Id).FirstOrDefaultAsync();
}
