using CytaVex.Modularity;
using CytaVex.Modules.Legal.ViewModels;

namespace CytaVex.Modules.Legal;

/// <summary>
/// Module Juridique — les chaînes juridiques des lots (réservation ou compromis, acte, remise des
/// clés), l'annuaire des notaires, le registre FGCMPI et les hypothèques. Ses services, le
/// fournisseur d'alertes FGCMPI et le point d'ouverture <c>legalchain</c> sont enregistrés par
/// convention.
/// </summary>
public class LegalModule : FeatureModuleBase
{
    public override IEnumerable<MenuContribution> GetMenuContributions()
    {
        return
        [
            new MenuContribution
            {
                PageViewModelType = typeof(LegalChainsViewModel),
                Text = "LegalChains",
                IconResourceKey = "DocumentFileIcon",
                Order = 62,
                Category = "Sales",
                RequiredPermission = "Permissions.Legal.LegalChains.View"
            }
        ];
    }
}
