/*
 * Declares the apartment service contract. It covers CRUD and paging, lookups by client and
 * project, and removal by client or project. It also covers cancellation, status and payment-type
 * changes, mode selection and a picture gallery per apartment. RemoveRange is the only synchronous
 * member.
 */
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Dtos;

namespace CytaVex.Projects.Blocs.Floors.Appartments;

public interface IApartmentAppService
{
    Task<GetApartmentDto> GetAsync(Guid id);

    Task<PagedResultDto<GetApartmentDto>> GetAllAsync(PagedApartmentResultRequestDto input);

    Task<GetApartmentDto> CreateAsync(CreateApartmentDto input);

    Task UpdateAsync(EditApartmentDto input);

    Task DeleteAsync(Guid id);

    Task<List<GetApartmentDto>> GetClientApartmentsAsync(Guid clientId);
    
    Task<List<GetApartmentDto>> GetClientApartmentsByProjectIdAsync(Guid clientId);

    /// <summary>
    /// Takes edit DTOs rather than ids and returns nothing.
    /// </summary>
    void RemoveRange(List<EditApartmentDto> appartments);

    Task<GetApartmentDto> GetAppartmentByIdAsync(Guid id);
    
    Task<bool> RemovedClientApartmentsByClientIdAsync(Guid clientId);
    
    Task<bool> RemovedApartmentsByProjectId(Guid projectId);

    Task<List<ClientApartmentDto>> GetClientsApartmentByProjectIdAsync(Guid projectId);

    /// <summary>
    /// Takes the whole apartment DTO rather than an id and reports the outcome as a bool.
    /// </summary>
    Task<bool> CancelApartmentAsync(GetApartmentDto appartment);
    
    Task<List<GetApartmentDto>> GetApartmentsByProjectWithClientAttachedOrUnAttachedAsync(Guid projectId, Guid clientId);
    
    /// <summary>
    /// negotiatedAmount defaults to null, so callers may change status and payment type without
    /// giving a negotiated price.
    /// </summary>
    Task UpdateApartmentStatusAsync(Guid id, Guid clientId, PaymentType selectedPaymentType, Status status, decimal? negotiatedAmount = null);
    
    Task<List<GetApartmentDto>> GetCancelledApartmentsByClientIdAsync(Guid clientId);
    
    Task UpdateApartmentModesAsync(Guid apartmentId, List<Guid> selectedModeIds);

    /// <summary>
    /// Gallery members key on the apartment id. Adding takes the whole File, while removal names
    /// the file by its own id.
    /// </summary>
    Task<List<Files.File>> GetPicturesAsync(Guid apartmentId);
    Task AddPictureInGalleryAsync(Guid apartmentId, Files.File file);
    Task RemovePictureFromGalleryAsync(Guid apartmentId, Guid fileId);

    /// <summary>
    /// Sets <see cref="Apartment.ClientId"/> to <paramref name="clientId"/> only when the
    /// apartment is currently X (free) or B (pre-booked). Never overrides an R/N/A/T state.
    /// The client id and its status change are recorded atomically in one save.
    /// </summary>
    Task AssignClientToApartmentIfNotAssignedAsync(Guid apartmentId, Guid clientId);
}
