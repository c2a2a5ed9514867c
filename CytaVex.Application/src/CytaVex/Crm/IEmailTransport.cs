using System.Threading.Tasks;

namespace CytaVex.Crm;

/// <summary>Sends email over the configured SMTP transport.</summary>
public interface IEmailTransport
{
    /// <summary>True when the SMTP transport can send.</summary>
    Task<bool> IsConfiguredAsync();

    /// <summary>Sends and logs the message.</summary>
    Task SendAsync(EmailMessage message);

    /// <summary>Sends and logs against <paramref name="source"/>.</summary>
    Task SendAsync(EmailMessage message, string source);
}
