/*
 * Input shape for creating a client: identity and party type, legal-entity details, contact and
 * social fields, classification references, commercial qualification and an attached stats object.
 * Unlike the edit input, email, address and birth place are non-nullable here, and the extra phone
 * is named SecondPhoneNumber.
 */
using CytaVex.Domain;
namespace CytaVex.Clients.Dtos;

public class CreateClientDto : EntityDto<Guid>
{
    public string FirstName { get; set; }

    public string LastName { get; set; }

    public ClientPartyType PartyType { get; set; }

    /// <summary>
    /// On reads, GetClientDto passes this with PartyType to ClientNaming.DisplayName to build
    /// FullName.
    /// </summary>
    public string? LegalName { get; set; }

    public string? LegalRepresentative { get; set; }

    public string? Nif { get; set; }

    public string? Nis { get; set; }

    public string? RegistreCommerce { get; set; }

    public string Phone { get; set; }

    public string Email { get; set; }

    public string Address { get; set; }

    public DateOnly? BirthDate { get; set; }

    public string BirthPlace { get; set; }

    public string? SecondPhoneNumber { get; set; }

    public string? Facebook { get; set; }

    public string? Twitter { get; set; }

    public string? Instagram { get; set; }

    public string? Country { get; set; }

    public string? City { get; set; }

    public Guid? ProfilePictureId { get; set; }

    public Guid? GroupId { get; set; }

    public Guid? ProfessionId { get; set; }

    /// <summary>
    /// Tag identifiers travel as one string rather than as a list.
    /// </summary>
    public string? TagIds { get; set; }

    // Commercial qualification.
    public ClientSource Source { get; set; }
    public decimal? BudgetMin { get; set; }
    public decimal? BudgetMax { get; set; }
    public Crm.PropertyKind? PreferredPropertyKind { get; set; }
    public double? MinSize { get; set; }
    public Guid? PreferredProjectId { get; set; }
    public string? Requirements { get; set; }

    public ClientStatsDto Stats { get; set; }
}
