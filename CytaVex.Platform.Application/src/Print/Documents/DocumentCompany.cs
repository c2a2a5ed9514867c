namespace CytaVex.Print.Documents;
/// <summary>Company values injected by the same merge context as record values.</summary>
public sealed class DocumentCompany
{
    public string Name { get; init; }
    public string? Address { get; init; }
    public string? City { get; init; }
    public string? Nif { get; init; }
    public string? Nis { get; init; }
    public string? Rc { get; init; }
    public string? ArticleImposition { get; init; }
    public string? BankAccount { get; init; }
    public string? LogoDataUri { get; init; }
    /// <summary>
    /// Both null and empty mean no logo.
    /// </summary>
    public bool HasLogo => !string.IsNullOrEmpty(LogoDataUri);
}
