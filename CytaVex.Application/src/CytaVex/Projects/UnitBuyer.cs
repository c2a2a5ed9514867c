using System;
using System.Collections.Generic;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Enums;

namespace CytaVex.Projects;

/// <summary>
/// One buyer of a unit: <see cref="ClientId"/> for writes; client name and party type for reads;
/// <see cref="SharePercent"/> the slice of the unit's sale price; <see cref="IsPrimary"/> the main purchaser.
/// </summary>
public class UnitBuyerDto
{
    public Guid ClientId { get; set; }

    public string ClientName { get; set; } = string.Empty;

    public ClientPartyType PartyType { get; set; }

    /// <summary>
    /// Percent of the unit's sale price, e.g. 50 for half of it.
    /// </summary>
    public decimal SharePercent { get; set; }

    public bool IsPrimary { get; set; }

    /// <summary>
    /// Position among the unit's buyers, used to order them when listing.
    /// </summary>
    public int Rank { get; set; }
}

/// <summary>
/// A buyer with the amounts - <see cref="ShareAmount"/>, <see cref="Paid"/> and <see cref="Remaining"/>.
/// </summary>
public sealed class UnitBuyerBalanceDto : UnitBuyerDto
{
    public decimal ShareAmount { get; set; }

    public decimal Paid { get; set; }

    /// <summary>
    /// Computed on every read and never stored; it goes negative when Paid exceeds ShareAmount.
    /// </summary>
    public decimal Remaining => ShareAmount - Paid;
}

/// <summary>One buyer-to-be and their percentage - the input of <see cref="SetUnitBuyersDto"/>.</summary>
public sealed class UnitBuyerShareDto
{
    public Guid ClientId { get; set; }

    public decimal SharePercent { get; set; }
}

/// <summary>
/// Re-set a unit's buyers and percentages - one call per unit.
/// </summary>
public sealed class SetUnitBuyersDto
{
    /// <summary>
    /// Kind tells which sort of unit UnitId points to, since ids of different kinds are looked up
    /// separately.
    /// </summary>
    public PropertyKind Kind { get; set; }

    public Guid UnitId { get; set; }

    /// <summary>
    /// The list replaces the unit's buyers as a whole rather than adding to them.
    /// </summary>
    public List<UnitBuyerShareDto> Buyers { get; set; } = new();
}

/// <summary>
/// One unit a client owns a share of, tagged with its kind: their share %, the share amount and the paid total.
/// </summary>
public sealed class CoOwnedUnitDto
{
    public PropertyKind Kind { get; set; }

    public Guid UnitId { get; set; }

    public string UnitName { get; set; } = string.Empty;

    public decimal SharePercent { get; set; }

    public decimal ShareAmount { get; set; }

    public decimal Paid { get; set; }
}
