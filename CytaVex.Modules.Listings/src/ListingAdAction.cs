/*
 * Builds the prompt material for drafting a French property ad from one listing. The constructor
 * only stores the service factories and text settings. Purpose composes the instructions for the
 * model. GatherAsync loads the listing with its pieces, copies each known value into a named
 * field, and records the names of absent ones so the prompt can tell the model what it must not
 * invent. Both factories are invoked only inside GatherAsync.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Company;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Modularity;

namespace CytaVex.Modules.Listings;

/// <summary>
/// «Rédiger une annonce» sur une opportunité. Rassemble les champs servis au prompt
/// et compte ce qui manque.
/// </summary>
public sealed class ListingAdAction : IAiQuickAction
{
    private readonly Func<IListingAppService> _listings;
    private readonly Func<ICompanyMentions> _mentions;
    private readonly string _titleKey;
    private readonly string _ton;
    private readonly string _consigne;

    public ListingAdAction(
        Func<IListingAppService> listings,
        Func<ICompanyMentions> mentions,
        string titleKey,
        string ton,
        string consigne)
    {
        _listings = listings;
        _mentions = mentions;
        _titleKey = titleKey;
        _ton = ton;
        _consigne = consigne;
    }

    public string EntityType => "listing";

    public string TitleKey => _titleKey;

    /// <summary>
    /// Le droit sur l'entité fait foi : celui qui peut ouvrir l'opportunité peut s'en servir
    /// pour cette action.
    /// </summary>
    public string? RequiredPermission => null;

    /// <summary>
    /// The tone and instruction strings are inserted verbatim. MaxLength is read every time Purpose
    /// is evaluated, so a settings change applies to the next prompt without a restart.
    /// </summary>
    public string Purpose =>
        $"Rédige une annonce immobilière en français, ton {_ton}. {_consigne} " +
        "Donne un titre, une description, puis trois points forts. " +
        "Ne cite AUCUN équipement, prestation ou caractéristique qui ne figure pas dans les champs fournis. " +
        "Reprends les prix et surfaces tels quels, sans arrondir ni embellir. " +
        $"Le tout doit tenir en {MaxLength} caractères au maximum.";

    /// <summary>Longueur maxi de l'annonce, réglable sans recompiler.</summary>
    private static int MaxLength => AppSettingsManager.Instance.Settings.AiListingMaxLength;

    public async Task<AiActionContext> GatherAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var listing = await _listings().GetListingWithPiecesIncludedAsync(entityId);
        if (listing is null)
        {
            // An unknown id yields the empty context rather than an exception, and no field is
            // reported as missing.
            return AiActionContext.Empty;
        }

        // The name is stored without the blank check that Add applies, so it can never appear in
        // the missing list.
        var fields = new Dictionary<string, string> { ["nom"] = listing.Name };
        var missing = new List<string>();

        // Blank or whitespace-only values go to missing instead of fields; other values are
        // trimmed, so " Nice " is stored as "Nice".
        void Add(string name, string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                missing.Add(name);
                return;
            }

            fields[name] = value.Trim();
        }

        Add("ville", listing.City);
        Add("quartier", listing.Neighborhood);
        Add("adresse", listing.Address);

        // Type, condition, orientation, year and floors are added only when present and are never
        // reported as missing.
        if (listing.Type is { } type)
        {
            fields["type"] = type.ToString();
        }

        if (listing.Condition is { } condition)
        {
            fields["état"] = condition.ToString();
        }

        if (listing.Orientation is { } orientation)
        {
            fields["orientation"] = orientation.ToString();
        }

        // A null, zero or negative size counts as missing. The format keeps at most two decimals
        // and drops trailing zeros, so 80.00 renders as "80 m²".
        if (listing.Size is > 0)
        {
            fields["surface"] = $"{listing.Size:0.##} m²";
        }
        else
        {
            missing.Add("surface");
        }

        if (listing.YearBuilt is { } year)
        {
            fields["année de construction"] = year.ToString();
        }

        if (listing.TotalFloors is { } floors)
        {
            fields["étages"] = floors.ToString();
        }

        // Le prix de vente effectif prime ; le loyer mensuel n'est qu'un repli.
        if (listing.ActualSellingPrice is > 0)
        {
            fields["prix de vente"] = AiToolFormat.Amount(listing.ActualSellingPrice.Value);
        }
        else if (listing.RentByMonthPrice is > 0)
        {
            fields["loyer mensuel"] = AiToolFormat.Amount(listing.RentByMonthPrice.Value);
        }
        else
        {
            missing.Add("prix");
        }

        if (listing.IsOffPlan)
        {
            // Mention légale obligatoire et obtenue de confiance, pas produite par le modèle.
            var mention = _mentions().OffPlanMention;
            if (string.IsNullOrWhiteSpace(mention))
            {
                // This missing entry carries its own instruction to the model, telling it not to
                // write the mention.
                missing.Add("mention de vente sur plan — n'en invente pas, signale simplement qu'elle doit être ajoutée");
            }
            else
            {
                fields["mention obligatoire à reprendre telle quelle"] = mention;
            }
        }

        var pieces = listing.Pieces;
        // Each piece renders as its name and size, for example "Salon (25 m²)". A null or empty
        // list is reported as missing, with an instruction to cite none.
        if (pieces is { Count: > 0 })
        {
            fields["pièces"] = string.Join(
                ", ",
                pieces.Select(piece => $"{piece.Name} ({piece.Size:0.##} m²)"));
        }
        else
        {
            missing.Add("pièces et prestations — n'en cite aucune");
        }

        return new AiActionContext(fields, missing);
    }
}
