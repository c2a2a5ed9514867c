namespace CytaVex.Modularity;

/// <summary>Une case d'un tableau : le texte affiché, et un signe optionnel pour les montants.</summary>
public sealed record AiCell(string Text, int Sign = 0);

/// <summary>Un tableau sorti d'une lecture, dessiné tel quel par l'interface.</summary>
public sealed record AiTable(
    IReadOnlyList<string> Columns,
    IReadOnlyList<IReadOnlyList<AiCell>> Rows);

/// <summary>Ce qu'un outil a trouvé, borné et déjà résumé.</summary>
public sealed record AiToolResult(
    IReadOnlyList<string> Rows,
    bool Truncated,
    string Scope)
{
    /// <summary>
    /// Rows and Scope stay empty and Truncated is false; only the reason in Refusal marks the
    /// result, and IsRefused follows from it.
    /// </summary>
    public static AiToolResult Denied(string reason) =>
        new([], false, string.Empty) { Refusal = reason };

    /// <summary>Demande une précision avant d'agir.</summary>
    public static AiToolResult NeedsPrecision(string question) =>
        new([], false, string.Empty) { Precision = question };

    /// <summary>Le fichier a été lu, et il ne contient rien d'actionnable.</summary>
    public static AiToolResult Nothing => new([], false, string.Empty) { HasNothingToSay = true };

    /// <summary>
    /// Une réponse qui tient en un tableau. Tableau ET résumé : chaque ligne devient
    /// « colonne : valeur » séparées par « · », et le tableau reste joint tel quel.
    /// </summary>
    public static AiToolResult FromTable(AiTable table, string scope) =>
        new(table.Rows
            .Select(row => string.Join(" · ", row.Select(
                (cell, column) => table.Columns[column] + " : " + cell.Text)))
            .ToList(), false, scope) { Table = table };

    /// <summary>Dessinable tel quel au poste, sans passer par le modèle.</summary>
    public AiTable? Table { get; init; }

    /// <summary>
    /// The factories above set at most one of these, but a result built directly may combine
    /// several.
    /// </summary>
    public string? Refusal { get; init; }
    public string? Precision { get; init; }
    /// <summary>
    /// The proposed change; its ExecuteAsync is held here and never invoked by this type.
    /// </summary>
    public AiPendingAction? Action { get; init; }
    public bool HasNothingToSay { get; init; }
    /// <summary>
    /// Both depend on nullness alone: an empty string still counts as refused or as needing
    /// precision.
    /// </summary>
    public bool IsRefused => Refusal is not null;
    public bool NeedsMorePrecision => Precision is not null;
}

/// <summary>
/// Ce qu'une action propose de changer : un LIEU dans le client et, en option, le nom d'un BOUTON.
/// Se diriger vers un classeur ne demande rien de plus qu'un ancrage.
/// </summary>
public sealed record AiActionTarget
{
    /// <summary>Le lieu, en lien vivant ou en nom d'onglet.</summary>
    public string Path { get; }

    /// <summary>Le bouton du formulaire ouvert en prime. Vide pour un simple aller.</summary>
    public string Button { get; }

    /// <summary>Oui si quelque chose s'ouvre en plus du lieu.</summary>
    public bool OpensAScreen { get; }

    /// <summary>
    /// Private, so targets come only from Completes, with an empty Button and OpensAScreen false,
    /// or from Opens, with OpensAScreen true.
    /// </summary>
    private AiActionTarget(string path, string button, bool opensAScreen)
    {
        Path = path;
        Button = button;
        OpensAScreen = opensAScreen;
    }

    /// <summary>Une redirection, le terme de l'action : l'utilisateur ne va pas plus loin.</summary>
    public static AiActionTarget Completes(string path) => new(path, string.Empty, opensAScreen: false);

    /// <summary>Le lieu et le bouton qui y fait agir.</summary>
    public static AiActionTarget Opens(string path, string button) => new(path, button, opensAScreen: true);
}

/// <summary>Une valeur telle que l'utilisateur la relirait, par champ.</summary>
public sealed record AiActionField(string Name, string Value);

/// <summary>
/// Ce qu'une action croit comprendre, AVANT de pouvoir y toucher : un résumé à lire, un lieu où
/// elle serait exécutée, et une continuation sans argument.
/// </summary>
public sealed record AiPendingAction(
    string Summary,
    AiActionTarget Target,
    Func<Task<string>> ExecuteAsync)
{
    /// <summary>
    /// Settable after creation, unlike the other members, and part of record equality.
    /// </summary>
    public Guid? TraceClientId { get; set; }

    /// <summary>Le détail transmis par l'action.</summary>
    public IReadOnlyList<AiActionField> Transmitted { get; init; } = Array.Empty<AiActionField>();
}
