using System;
using System.Threading.Tasks;
using CytaVex.Crm;
using CytaVex.Print.Documents;

namespace CytaVex.Projects;

/// <summary>Contrat de réservation : d'un appartement, ou d'une unité désignée par sa nature.</summary>
public interface IContractDocumentService
{
    /// <summary>
    /// Apartments are addressed by id alone; other units need their PropertyKind.
    /// </summary>
    Task OpenReservationAsync(Guid apartmentId);
    Task<DocumentResult> BuildReservationAsync(Guid apartmentId);
    /// <summary>
    /// Covers units other than apartments, which are identified by kind plus id.
    /// </summary>
    Task OpenUnitReservationAsync(PropertyKind kind, Guid unitId);
    Task<DocumentResult> BuildUnitReservationAsync(PropertyKind kind, Guid unitId);
}
