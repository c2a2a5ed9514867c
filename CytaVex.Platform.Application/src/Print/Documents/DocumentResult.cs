/*
 * Holds the rendered HTML, the sanitized file name and the unresolved required fields.
 */
namespace CytaVex.Print.Documents;

public sealed record DocumentResult(string Key, string Html, string FileName,
    IReadOnlyList<string> MissingMentions) {
    public bool IsComplete => MissingMentions.Count == 0;
}
