/*
 * Read model of a client returned to callers. Besides the stored fields, it exposes FullName and
 * IsLegalEntity, which are computed from PartyType and the name fields each time they are read.
 * The client's units are split into active and cancelled apartment, premise and parking lists.
 * Optional stats, group and profession objects sit beside their identifiers, and pipeline status
 * and follow-up timestamps appear here but not in the create or edit inputs.
 */
using CytaVex.Domain;
using System.ComponentModel.DataAnnotations;
using CytaVex.Enums;
using CytaVex.Projects;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Clients.Dtos;

public class GetClientDto : EntityDto<Guid>
{
    [Required] public string FirstName { get; set; }

    [Required] public string LastName { get; set; }

    /// <summary>
    /// Get-only, so it is emitted on output but never set from input; ClientNaming.DisplayName
    /// chooses the name from PartyType, LegalName and the personal names.
    /// </summary>
    public string FullName => ClientNaming.DisplayName(PartyType, LegalName, FirstName, LastName);

    public ClientPartyType PartyType { get; set; }

    public string? LegalName { get; set; }

    public string? LegalRepresentative { get; set; }

    public bool IsLegalEntity => PartyType == ClientPartyType.LegalEntity;

    public string? Nif { get; set; }

    public string? Nis { get; set; }

    public string? RegistreCommerce { get; set; }

    public string? Phone { get; set; }

    public string? Email { get; set; }

    public Sex Sex { get; set; }

    public string? Address { get; set; }

    public DateOnly? BirthDate { get; set; }

    public string? BirthPlace { get; set; }

    public List<Apartment> Apartments { get; set; }

    public List<Premise> Premises { get; set; }

    public List<Parking> Parkings { get; set; }

    /// <summary>
    /// Cancelled units are kept in their own lists, apart from the active ones above.
    /// </summary>
    public List<Apartment> CancelledApartments { get; set; }
    public List<Premise> CancelledPremises { get; set; }
    public List<Parking> CancelledParkings { get; set; }

    /// <summary>
    /// NotMapped keeps this flag out of Entity Framework column mapping.
    /// </summary>
    [NotMapped] public bool IsDeleteFromAnOtherPage { get; set; }

    public ClientStatsDto? ClientStats { get; set; }

    public string? SecondPhone { get; set; }

    public string? Facebook { get; set; }

    public string? Twitter { get; set; }

    public string? Instagram { get; set; }

    public string? City { get; set; }

    public string? Country { get; set; }

    public Guid? ProfilePictureId { get; set; }

    public Guid? GroupId { get; set; }

    public GroupDto? Group { get; set; }

    public Guid? ProfessionId { get; set; }

    public ProfessionDto? Profession { get; set; }

    public string? TagIds { get; set; }

    // Pipeline + commercial qualification.
    public ClientStatus Status { get; set; }
    public ClientSource Source { get; set; }
    public DateTime? NextFollowUpDate { get; set; }
    public DateTime? LastInteractionAt { get; set; }
    public decimal? BudgetMin { get; set; }
    public decimal? BudgetMax { get; set; }
    public string? Requirements { get; set; }
    public Crm.PropertyKind? PreferredPropertyKind { get; set; }
    public double? MinSize { get; set; }
    public Guid? PreferredProjectId { get; set; }
}
