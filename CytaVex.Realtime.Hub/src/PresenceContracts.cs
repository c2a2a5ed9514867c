using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace CytaVex.Realtime.Hub;

/// <summary>Inbound <c>Announce</c> payload: identifieert de aanroepende gebruiker in het bedrijf van de aanroeper.</summary>
public sealed class AnnounceRequest
{
    /// <summary>Het <c>Users.Id</c>-id van de aanroepende gebruiker.</summary>
    [Range(1, long.MaxValue)]
    public long UserId { get; init; }

    /// <summary>De weergegeven naam van de aanroepende gebruiker.</summary>
    [Required]
    [StringLength(200)]
    public string UserName { get; init; } = null!;
}

/// <summary>Inbound <c>Viewing</c>-payload: het scherm dat <i>deze</i> connectie nu bekijkt.</summary>
public sealed class ViewingRequest
{
    /// <summary>Korte sleutel van het bekeken scherm (het actieve tabblad) — bv. <c>pipeline</c>, <c>planning</c>, <c>properties:detail:1234</c>.</summary>
    [Required]
    [StringLength(64)]
    public string Screen { get; init; } = null!;
}
