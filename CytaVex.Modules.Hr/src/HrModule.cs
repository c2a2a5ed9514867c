using CytaVex.Modularity;
using CytaVex.Modules.Hr.ViewModels;

namespace CytaVex.Modules.Hr;

/// <summary>
/// Module RH — les salariés (fiche, historique de salaire, documents, attestation de travail),
/// les congés et les notes de frais. Ses services et les points d'ouverture <c>employee</c> et
/// <c>expense</c> sont enregistrés par convention.
/// </summary>
public class HrModule : FeatureModuleBase
{
    public override IEnumerable<MenuContribution> GetMenuContributions()
    {
        return
        [
            new MenuContribution
            {
                PageViewModelType = typeof(EmployeesViewModel),
                Text = "Employees",
                IconResourceKey = "UserTickedIcon",
                Order = 70,
                Category = "Hr",
                RequiredPermission = "Permissions.Hr.Employees.View"
            },
            new MenuContribution
            {
                PageViewModelType = typeof(LeavesViewModel),
                Text = "Leaves",
                IconResourceKey = "CalenderIcon",
                Order = 71,
                Category = "Hr",
                RequiredPermission = "Permissions.Hr.Leaves.View"
            }
        ];
    }
}
