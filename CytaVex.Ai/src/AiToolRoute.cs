using System.Globalization;
using System.Text;
using CytaVex.Modularity;

namespace CytaVex.Ai;

/// <summary>
/// The assistant's first reach: the one tool it always sees, which hands over
/// the tools of the bureau named in the request — and only those.
///
/// The board lists the bureaux and nothing else: no tool of any of them, no
/// argument line, no schema. The model weighs a short list of names against the
/// question. A tool that names no bureau is carried in EVERY turn and gated by
/// nothing here — the fence is the route into a bureau, and
/// <see cref="AiToolbox.Undomained"/> stays outside it.
///
/// A question whose bureau the model names correctly is answered off the bench
/// it opens; a name that matches no bureau is refused on the spot, and the
/// refusal hands back the bureaux themselves. Opening a bureau is
/// process-local, never a permission: the tools it returns are exactly
/// <see cref="AiToolbox.ToolsOf"/>, and every one of them is gated, at call
/// time, as it always was.
/// </summary>
public sealed partial class AiToolRoute
{
    /// <summary>What the model calls to open a bureau. The catalogue line names it.</summary>
    public const string OpenDomain = "ouvrir_domaine";

    readonly AiToolbox _toolbox;
    readonly IAiTool _chooser;
    /// <summary>
    /// Name of the open domain; only one is open at a time, and opening another replaces it.
    /// </summary>
    string? _open;

    public AiToolRoute(AiToolbox toolbox, string? openFrom = null)
    {
        _toolbox = toolbox;
        // Built here because the chooser needs this route in order to open domains on it.
        _chooser = new DomainChooser(this);

        // Opening from a name at construction goes through the same matching, so an unknown name
        // leaves nothing open and the refusal is discarded.
        if (!string.IsNullOrWhiteSpace(openFrom)) Open(openFrom);
    }

    /// <summary>The bureau open right now, or <c>null</c> when none is.</summary>
    public string? Current => _open;

    /// <summary>
    /// Whether this toolbox is routed at all. With no bureau reachable, the
    /// assistant keeps its flat catalogue and nothing here changes.
    /// </summary>
    public bool IsTiered => _toolbox.Domains.Count > 0;

    /// <summary>
    /// The tools this turn declares: every tool that answers through no bureau
    /// — kept on the board whatever is open — plus the opener, plus the open
    /// bureau's own tools. When the toolbox is not routed, simply every
    /// permitted tool.
    /// </summary>
    public IReadOnlyList<IAiTool> Declared
        => !IsTiered
            ? _toolbox.Permitted
            : [.. _toolbox.Undomained.Append(_chooser).Concat(_open is null ? [] : _toolbox.ToolsOf(_open))];

    /// <summary>Whether a call is the opener rather than a tool it reached onto the board.</summary>
    public bool Routes(string toolName)
        => IsTiered && string.Equals(toolName, OpenDomain, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Opens the bureau the model named, and hands back its tools. The
    /// arguments are not a wish: a name that matches nothing is refused with
    /// the catalogue again, so the model can try once more rather than
    /// carrying on without the tools it needed.
    /// </summary>
    public AiToolResult Open(IReadOnlyDictionary<string, string> arguments)
        // Whichever argument the model wrote its answer in.
        => Open(string.Join(' ', arguments.Values));

    /// <summary>
    /// Matching runs against Domains, so a domain this user cannot reach can never be opened, even
    /// by its exact name.
    /// </summary>
    AiToolResult Open(string wanted)
    {
        // Folded once so that "Personne", " personne " and an accented spelling all compare equal.
        var asked = Fold(wanted);
        var offered = _toolbox.Domains;

        // Exact first, however the model cased or accented the name. Only a closed
        // vocabulary may fall through to containment — the reverse direction
        // would pick "personne" the moment a model wrote "personnel".
        var domain = offered.FirstOrDefault(domain => Fold(domain.Name) == asked)
                     ?? offered.FirstOrDefault(domain => asked.Contains(Fold(domain.Name), StringComparison.Ordinal));

        if (domain is null)
            return AiToolResult.Denied(
                "domaine inconnu — choisissez parmi : " + string.Join(", ", offered.Select(domain => domain.Name)));

        // The domain's declared name is stored, not the model's spelling, so ToolsOf and Declared
        // match it afterwards.
        _open = domain.Name;

        return new AiToolResult(
            ["outils du domaine " + domain.Name + " : "
             + string.Join(", ", _toolbox.ToolsOf(domain.Name).Select(tool => tool.Name))],
            false,
            string.Empty);
    }

    /// <summary>
    /// The board's shape: what each bureau is for, and nothing it contains.
    /// This is what the domain tool says before any bureau is open — a name,
    /// and a purpose, with neither argument lines nor any tool of the domain.
    /// </summary>
    public string Catalogue()
        => "Ouvre un domaine et rend la liste de ses outils. Appelle-le EN PREMIER, "
           + "avec le seul nom du domaine voulu, puis sers-toi des outils qu'il te donne. Domaines : "
           + string.Join(" ; ", _toolbox.Domains.Select(domain => domain.Name + " — " + domain.Purpose));

    /// <summary>Lower case, no accents, no surrounding white space: " Personne " names "personne".</summary>
    static string Fold(string text)
    {
        // FormD splits an accented letter into base letter plus a non-spacing mark, which the loop
        // drops: "é" becomes "e".
        var decomposed = text.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
        var builder = new StringBuilder(decomposed.Length);

        foreach (var character in decomposed)
            if (CharUnicodeInfo.GetUnicodeCategory(character) != UnicodeCategory.NonSpacingMark)
                builder.Append(character);

        return builder.ToString();
    }
}
