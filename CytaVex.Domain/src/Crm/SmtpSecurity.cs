namespace CytaVex.Security;

/// <summary>
/// How the connection to the mail server is secured.
/// </summary>
public enum SmtpSecurity
{
    None = 0,
    StartTls = 1,
    SslOnConnect = 2,
}
