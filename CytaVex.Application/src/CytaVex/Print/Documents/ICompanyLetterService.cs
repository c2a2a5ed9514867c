using System.Threading.Tasks;
using CytaVex.Clients.Dtos;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Rentals;
using CytaVex.Repositories.Projects.Dto;

namespace CytaVex.Print.Documents;

/// <summary>Ouvre un courrier de la société (désigné par sa clé de document) pour un sujet donné.</summary>
public interface ICompanyLetterService
{
    /// <summary>
    /// The document key is expected to be one of the DocumentKeys constants.
    /// </summary>
    Task OpenForClientAsync(string documentKey, GetClientDto client);
    Task OpenForLeaseAsync(string documentKey, LeaseDto lease);
    Task OpenForPremiseAsync(string documentKey, GetPremiseDto premise);
    Task OpenForParkingAsync(string documentKey, GetParkingDto parking);
    /// <summary>
    /// Letters attached to a project take the list-row DTO, not the full project DTO.
    /// </summary>
    Task OpenForProjectAsync(string documentKey, GetAllProjectsDto project);
}
