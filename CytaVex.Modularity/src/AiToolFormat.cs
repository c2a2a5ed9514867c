namespace CytaVex.Modularity;

/// <summary>
/// How the AI's tools write the values they present to the language model.
///
/// Every Module's tools describe money and links. They describe them in one
/// way, and the way is chosen by the product — not hardcoded, so a product
/// that prices in another currency changes one registration rather than
/// touching every Module's prompts.
/// </summary>
public static class AiToolFormat
{
    /// <summary>Renders a monetary amount for this response.</summary>
    public static Func<decimal, string> Writer { get; set; } =
        value => value.ToString("N2", System.Globalization.CultureInfo.GetCultureInfo("fr-DZ")) + " DA";

    /// <summary>Writes a monetary amount with the current <see cref="Writer"/>.</summary>
    public static string Amount(decimal value) => Writer(value);

    /// <summary>
    /// References an entity in a way the assistant's answer can show the
    /// user, and that a test can read back afterwards.
    /// </summary>
    public static string Link(string kind, Guid id, string label)
    {
        // A blank label falls back to the kind, and a real one is trimmed. Brackets in the shown
        // text are then blanked. Example: label " Lot [B] " becomes "Lot  B ", giving
        // [[lease:{id}|Lot  B ]]. The kind inside the link prefix is used as given.
        var text = string.IsNullOrWhiteSpace(label) ? kind : label.Trim();

        // `]` and `[` would end the link early and show the reader its own
        // raw guts, so they are replaced with spaces.
        text = text.Replace("]", " ").Replace("[", " ");

        // Without an id there is no record to open, so the reference
        // degrades to its label rather than a link that cannot resolve.
        return id == Guid.Empty ? text : $"[[{kind}:{id}|{text}]]";
    }
}
