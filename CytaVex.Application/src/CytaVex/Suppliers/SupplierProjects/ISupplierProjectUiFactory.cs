using CytaVex.Carriers;
using CytaVex.Suppliers.SupplierProjects.Dtos;

namespace CytaVex.Suppliers.SupplierProjects;

/// <summary>
/// Constructeurs des liens « Ajouter » / « Modifier » d'un fournisseur-chantier. Un port UI :
/// l'implémentation vit côté hôte.
/// </summary>
public interface ISupplierProjectUiFactory
{
    /// <summary>
    /// Lien d'ajout d'un fournisseur à un chantier.
    /// </summary>
    object CreateAddSupplierProjectLink(CarrierRef carrier);

    /// <summary>
    /// Lien de modification d'un fournisseur-chantier. <paramref name="isSupplierChangable"/> indique
    /// si le fournisseur du lien peut être changé.
    /// </summary>
    object CreateEditSupplierProjectLink(GetSupplierProjectDto supplierProject, bool isSupplierChangable = true);
}
