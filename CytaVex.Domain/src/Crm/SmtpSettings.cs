using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;
using CytaVex.Security;

namespace CytaVex.Crm;

/// <summary>
/// The company's outgoing mail server. The password is stored protected, never in clear.
/// </summary>
[Table("SmtpSettings", Schema = "crm")]
public class SmtpSettings : CompanyEntityBase<Guid>
{
    public string Host { get; set; } = string.Empty;
    public int Port { get; set; } = 587;
    public SmtpSecurity Security { get; set; } = SmtpSecurity.StartTls;
    public string UserName { get; set; } = string.Empty;
    public string ProtectedPassword { get; set; }
    public string FromAddress { get; set; } = string.Empty;
    public string FromName { get; set; } = string.Empty;

    /// <summary>When a test message last went through; cleared when the server changes.</summary>
    public DateTime? VerifiedAt { get; set; }
    public int ConsecutiveFailures { get; set; }
}
