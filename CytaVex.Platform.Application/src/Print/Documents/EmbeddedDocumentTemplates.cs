/*
 * Loads every embedded resource whose name contains the templates marker from each given assembly,
 * once, at construction. Files ending in .liquid become template bodies keyed by their name
 * without the extension. JSON files named labels-* or tags-* are merged into per-language word
 * tables. Every later lookup only reads these dictionaries. A later resource with the same name,
 * or a word with the same key, overwrites an earlier one, so the order of the assemblies decides
 * which one wins.
 */
using System.IO;
using System.Reflection;
using System.Text.Json;
using CytaVex.Enums;

namespace CytaVex.Print.Documents;

/// <summary>
/// Reads the document templates, the shared layout, and the words beside them from the assemblies that embed them.
/// </summary>
public sealed class EmbeddedDocumentTemplates : IDocumentTemplates
{
    /// <summary>The shared shell every document is put inside. Named like a document only because it is read by the same route.</summary>
    private const string LayoutName = "layout";
    private const string Marker = ".Print.Documents.Templates.";
    private readonly Dictionary<string, string> _templates = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<Language, Dictionary<string, string>> _labels = [];
    private readonly Dictionary<Language, Dictionary<string, string>> _tags = [];

    /// <param name="assemblies">The assemblies whose embedded resources are documents and words. Empty is allowed.</param>
    public EmbeddedDocumentTemplates(params Assembly[] assemblies)
    {
        foreach (var assembly in assemblies)
        {
            foreach (var resource in assembly.GetManifestResourceNames())
            {
                var at = resource.IndexOf(Marker, StringComparison.Ordinal);
                if (at < 0) { continue; }

                // Only the part after the marker is kept, so a resource ending in
                // ".Print.Documents.Templates.labels-fr.json" is handled as "labels-fr.json".
                var name = resource[(at + Marker.Length)..];
                var content = Read(assembly, resource);

                if (name.EndsWith(".liquid", StringComparison.OrdinalIgnoreCase))
                {
                    // "phase-budget.liquid" is stored under "phase-budget", and the
                    // case-insensitive comparer lets a lookup use any case.
                    _templates[name[..^".liquid".Length]] = content;
                }
                else if (name.StartsWith("labels-", StringComparison.OrdinalIgnoreCase))
                {
                    Merge(_labels, name, content);
                }
                else if (name.StartsWith("tags-", StringComparison.OrdinalIgnoreCase))
                {
                    Merge(_tags, name, content);
                }
            }
        }
    }

    /// <summary>
    /// The layout is looked up on each read, so a missing layout fails only when a document is
    /// rendered, not when the class is built.
    /// </summary>
    public string Layout => _templates.TryGetValue(LayoutName, out var layout)
        ? layout
        : throw new InvalidOperationException("No document layout was found. Templates/layout.liquid must be an EmbeddedResource.");

    public IReadOnlyDictionary<string, string> ByName => _templates;

    /// <summary>The shipped body of a document, or null when none ships.</summary>
    public string? Body(string documentKey) => _templates.TryGetValue(documentKey, out var body) ? body : null;

    public IReadOnlyDictionary<Language, Dictionary<string, string>> LabelsByLanguage => _labels;

    /// <summary>
    /// A language with no table gives a new empty dictionary rather than null, so callers can look
    /// up words without a check.
    /// </summary>
    public IReadOnlyDictionary<string, string> Labels(Language language) => _labels.TryGetValue(language, out var words) ? words : new Dictionary<string, string>();

    public IReadOnlyDictionary<string, string> Tags(Language language) => _tags.TryGetValue(language, out var names) ? names : new Dictionary<string, string>();

    private static void Merge(Dictionary<Language, Dictionary<string, string>> into, string name, string json)
    {
        // "labels-fr.json" splits into "labels", "fr" and "json", so parts[1] is the language
        // code.
        var parts = name.Split(['-', '.']);
        // A name with no dash or dot carries no language code and is skipped.
        if (parts.Length < 2)
        {
            return;
        }

        // Any code other than "fr" falls to English, so "labels-de.json" would merge into the
        // English table.
        var language = string.Equals(parts[1], "fr", StringComparison.OrdinalIgnoreCase) ? Language.Fr : Language.En;
        var words = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
        if (words is null) { return; }

        if (!into.TryGetValue(language, out var target))
        {
            // The comparer is set here, so each table ignores case whatever comparer the
            // deserialized dictionary had.
            into[language] = target = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        foreach (var (key, value) in words)
        {
            target[key] = value;
        }
    }

    private static string Read(Assembly assembly, string resource)
    {
        using var stream = assembly.GetManifestResourceStream(resource)!;
        using var reader = new StreamReader(stream);
        // StreamReader decodes as UTF-8 unless a byte order mark says otherwise.
        return reader.ReadToEnd();
    }
}
