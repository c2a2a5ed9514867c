namespace CytaVex.Execution;

// Un argument/paramètre qu'une action ou un export saisit — intrinsèque à la définition, exposé
// par l'API des métadonnées (généricité : le client le lit, le dialogue se rend seul). EntityType
// n'est renseigné que pour un sélecteur d'enregistrement ; ne porte aucune logique métier.
public sealed record ExecutionArgument(string Name, ExecutionArgumentKind Kind, bool Required, string LabelKey, string? EntityType = null)
{
    /// <summary>
    /// Only this factory sets EntityType; every other kind leaves it null.
    /// </summary>
    public static ExecutionArgument Record(string name, string entityType, string labelKey, bool required = true)
        => new(name, ExecutionArgumentKind.Record, required, labelKey, entityType);

    public static ExecutionArgument Year(string name, string labelKey, bool required = true) => new(name, ExecutionArgumentKind.Year, required, labelKey);

    public static ExecutionArgument Month(string name, string labelKey, bool required = true) => new(name, ExecutionArgumentKind.Month, required, labelKey);

    public static ExecutionArgument Date(string name, string labelKey, bool required = true) => new(name, ExecutionArgumentKind.Date, required, labelKey);

    /// <summary>
    /// Text and Number default to optional, unlike record, year, month and date, which default to
    /// required.
    /// </summary>
    public static ExecutionArgument Text(string name, string labelKey, bool required = false) => new(name, ExecutionArgumentKind.Text, required, labelKey);

    public static ExecutionArgument Number(string name, string labelKey, bool required = false) => new(name, ExecutionArgumentKind.Number, required, labelKey);
}
