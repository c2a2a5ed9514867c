// UNIQUE constructeurs des FICHES FONCIÈRES d'une unité (lot, parking, cédant, fournisseur) —
// rendu SERVEUR à l'ouverture.

using System.Threading.Tasks;
using CytaVex.Clients.Dtos;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Repositories.Projects.Dto;
using CytaVex.Suppliers.SupplierProjects.Dtos;

namespace CytaVex.Print.Documents;

/// <summary>
/// Only builder of the unit sheets; each one is rendered on the server when it is opened.
/// </summary>
public interface ISheetDocumentService
{
    Task OpenPremiseAsync(GetPremiseDto premise);
    Task OpenParkingAsync(GetParkingDto parking);
    Task OpenClientAsync(GetClientDto client);
    Task OpenSupplierProjectAsync(GetSupplierProjectDto supplierProject);
    /// <summary>
    /// Builds the project attestation from the list-row project DTO.
    /// </summary>
    Task OpenProjectAttestationAsync(GetAllProjectsDto project);
}
