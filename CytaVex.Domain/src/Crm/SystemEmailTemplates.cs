/*
 * Defines the keys of three built-in email templates and pairs each key with a default label,
 * subject and body.
 */
namespace CytaVex.Crm;

/// <summary>The 3 built-in template keys, with their default label, subject and
/// body.</summary>
public static class SystemEmailTemplates
{
    /// <summary>
    /// Each key constant is also the first item of its tuple in All, so a search of All by one of
    /// these constants finds its defaults.
    /// </summary>
    public const string Reminder = "relance";
    public const string CallForFunds = "appel-de-fonds";
    public const string FormalNotice = "mise-en-demeure";

    /// <summary>
    /// Expression-bodied, so every read builds a new list of the three tuples. Subjects and bodies
    /// carry brace placeholders such as {client.nom}, {montant} and {echeance}, and bodies break
    /// lines with \r\n.
    /// </summary>
    public static IReadOnlyList<(string Key, string Label, string Subject, string Body)> All =>
    [
        (Reminder, "Relance", "{societe.nom} — suite à notre échange", "Bonjour {client.prenom} {client.nom},\r\n\r\nNous revenons vers vous au sujet de {bien.reference}.\r\nNous restons à votre disposition pour toute question.\r\n\r\nCordialement,\r\n{vendeur.nom}\r\n{societe.nom} — {societe.telephone}"),
        (CallForFunds, "Appel de fonds", "{societe.nom} — appel de fonds {bien.reference}", "Bonjour {client.prenom} {client.nom},\r\n\r\nDans le cadre de votre acquisition {bien.reference} ({bien.projet}),\r\nnous vous informons qu'une échéance de {montant} est due\r\nle {echeance}.\r\n\r\nNous vous remercions de bien vouloir procéder au règlement dans\r\nles délais convenus.\r\n\r\nCordialement,\r\n{societe.nom}\r\n{societe.adresse} — {societe.telephone}"),
        (FormalNotice, "Mise en demeure", "{societe.nom} — mise en demeure de payer", "Madame, Monsieur {client.nom},\r\n\r\nSauf erreur de notre part, l'échéance de {montant} due le\r\n{echeance} au titre de {bien.reference} demeure impayée à ce jour.\r\n\r\nNous vous mettons en demeure de régulariser cette situation.\r\nÀ défaut, nous serons contraints d'engager les voies de droit.\r\n\r\n{societe.nom}\r\n{societe.adresse}"),
    ];
}
