using CytaVex.Modularity;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments;

namespace CytaVex.Modules.Promotions;

/// <summary>
/// Un courrier de convocation, posé depuis la fiche du lot. On y glisse le contact, son prix et
/// sa surface, et on confie le gabarit au modèle — la date et le lieu y restent en blanc, car ils
/// se branchent avec le rendez-vous une fois pris.
/// </summary>
public sealed class ConvocationDraftAction(Func<IApartmentAppService> apartments) : IAiQuickAction
{
    public string EntityType => "apartment";

    public string TitleKey => "AiActionDraftConvocation";

    public string RequiredPermission => "Permissions.Projects.Projects.View";

    public string Purpose =>
        "Rédige un projet de courrier de convocation pour la signature, en français, sur un ton professionnel et sobre. Laisse la date et le lieu du rendez-vous en blanc, entre crochets.";

    public async Task<AiActionContext> GatherAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var apartment = await apartments().GetAppartmentByIdAsync(entityId);

        // An unknown lot returns the empty context rather than partial facts.
        if (apartment is null)
            return AiActionContext.Empty;

        var facts = new Dictionary<string, string> { ["lot"] = apartment.Name };
        // A missing buyer or price is listed here instead of being silently dropped, so the
        // context states the gap.
        var missing = new List<string>();

        if (apartment.Client is { } client)
            facts["destinataire"] = client.FullName;
        else
            missing.Add("destinataire — ce lot n'est rattaché à aucun contact");

        if (apartment.TotalPrice is { } price)
            facts["prix du lot"] = AiToolFormat.Amount(price);
        else
            missing.Add("prix du lot");

        // Up to two decimals with trailing zeros dropped, current culture: 80 gives "80 m²",
        // 72.456 gives "72.46 m²".
        facts["surface"] = $"{apartment.Size:0.##} m²";
        // Any status other than Reserved or Sold is stated as available.
        facts["état"] = apartment.Status switch
        {
            Status.Reserved => "réservé",
            Status.Sold => "vendu",
            _ => "disponible",
        };

        return new AiActionContext(facts, missing);
    }
}
