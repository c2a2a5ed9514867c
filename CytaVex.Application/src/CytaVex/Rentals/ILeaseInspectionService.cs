using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Print.Documents;

namespace CytaVex.Rentals;

/// <summary>
/// Entry and exit inspections of a lease.
/// </summary>
public interface ILeaseInspectionService
{
    Task<List<LeaseInspectionDto>> GetForLeaseAsync(Guid leaseId);

    /// <summary>
    /// Prépare l'état des lieux pour un bail et un moment donnés.
    /// </summary>
    Task<SaveLeaseInspectionDto> PrepareAsync(Guid leaseId, InspectionKind kind);

    /// <summary>
    /// Saves the DTO that PrepareAsync returned, once filled in.
    /// </summary>
    Task<LeaseInspectionDto> SaveAsync(SaveLeaseInspectionDto input);

    /// <summary>Confronte l'état de sortie à celui d'entrée.</summary>
    Task<List<InspectionDegradationDto>> CompareAsync(Guid leaseId);

    /// <summary>L'état des lieux comme document.</summary>
    Task<DocumentResult> BuildAsync(Guid inspectionId);

    /// <summary>Ouvre l'état des lieux comme document.</summary>
    Task OpenAsync(Guid inspectionId);
}
