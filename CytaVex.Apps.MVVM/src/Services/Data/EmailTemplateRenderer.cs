using System.Text.RegularExpressions;

namespace CytaVex.Apps.MVVM.Services.Data;

/// <summary>
/// Fills the <c>{variable}</c> placeholders of an e-mail template's subject and body from a set
/// of values. A placeholder with no value stays as written and is reported in
/// <see cref="RenderedEmail.Unresolved"/>.
/// </summary>
public static partial class EmailTemplateRenderer
{
    /// <summary>
    /// The variables the application supplies to templates.
    /// </summary>
    public static IReadOnlyList<string> KnownVariables { get; } =
    [
        "client.nom", "client.prenom", "client.email", "client.telephone",
        "bien.reference", "bien.projet",
        "societe.nom", "societe.adresse", "societe.telephone",
        "montant", "echeance", "date"
    ];

    public sealed record RenderedEmail(string Subject, string Body, IReadOnlyList<string> Unresolved)
    {
        public bool HasUnresolved => Unresolved.Count > 0;
    }

    public static RenderedEmail Render(string subject, string body, IReadOnlyDictionary<string, string> values)
    {
        var unresolved = new List<string>();
        string Fill(string text) => string.IsNullOrEmpty(text)
            ? text ?? string.Empty
            : Placeholder().Replace(text, match =>
            {
                var name = match.Groups[1].Value.Trim();
                if (values is not null && values.TryGetValue(name, out var value))
                    return value ?? string.Empty;
                if (!unresolved.Contains(name)) unresolved.Add(name);
                return match.Value;
            });

        return new RenderedEmail(Fill(subject), Fill(body), unresolved);
    }

    [GeneratedRegex(@"\{([^{}\r\n]+)\}")]
    private static partial Regex Placeholder();
}
