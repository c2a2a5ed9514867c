/*
 * Data shapes for lease inspections and their comparison. LeaseInspectionDto is read back and
 * SaveLeaseInspectionDto is sent for saving; both carry RowVersion for IHasConcurrencyToken
 * alongside the room list. InspectionDegradationDto pairs a room's entry and exit conditions.
 */
using Microsoft.EntityFrameworkCore;

using CytaVex.Company;
using CytaVex.Domain;

namespace CytaVex.Rentals;

public sealed class LeaseInspectionDto : IHasConcurrencyToken
{
    /// <summary>
    /// No initializer, so it is null on a new instance until set.
    /// </summary>
    public byte[] RowVersion { get; set; }

    public Guid Id { get; set; }

    public Guid LeaseId { get; set; }

    public InspectionKind Kind { get; set; }

    public DateTime Date { get; set; }

    public string? Notes { get; set; }

    public bool TenantSigned { get; set; }

    public bool LandlordSigned { get; set; }

    public List<InspectionRoomDto> Rooms { get; set; } = [];
}

public sealed class SaveLeaseInspectionDto : IHasConcurrencyToken
{
    public byte[] RowVersion { get; set; }

    public Guid Id { get; set; }

    public Guid LeaseId { get; set; }

    public InspectionKind Kind { get; set; }

    /// <summary>
    /// Defaults to today when the save form is created.
    /// </summary>
    public DateTime Date { get; set; } = DateTime.Today;

    public string? Notes { get; set; }

    public bool TenantSigned { get; set; }

    public bool LandlordSigned { get; set; }

    public List<InspectionRoomDto> Rooms { get; set; } = [];
}

/// <summary>Ce qui s'est dégradé entre les deux états des lieux — la matière d'une retenue sérieuse sur le dépôt.</summary>
public sealed class InspectionDegradationDto
{
    public string Room { get; set; } = string.Empty;

    public RoomCondition EntryCondition { get; set; }

    public RoomCondition ExitCondition { get; set; }

    public string? ExitNote { get; set; }
}
