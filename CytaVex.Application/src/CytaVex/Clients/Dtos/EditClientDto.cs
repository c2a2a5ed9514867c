/*
 * Input shape for editing an existing client, matching the create input in its identity,
 * legal-entity, social, classification and qualification fields. It differs in three ways: email,
 * address and birth place are nullable, the extra phone is named SecondPhone, and no stats object
 * is carried.
 */
using CytaVex.Domain;
using CytaVex.Projects;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Clients.Dtos;

public class EditClientDto : EntityDto<Guid>
{
    public string FirstName { get; set; }

    public string LastName { get; set; }

    public ClientPartyType PartyType { get; set; }

    public string? LegalName { get; set; }

    public string? LegalRepresentative { get; set; }

    public string? Nif { get; set; }

    public string? Nis { get; set; }

    public string? RegistreCommerce { get; set; }

    public string Phone { get; set; }
    public string? SecondPhone { get; set; }

    public string? Email { get; set; }

    public string? Address { get; set; }

    public DateOnly? BirthDate { get; set; }

    public string? BirthPlace { get; set; }

    public string? Facebook { get; set; }

    public string? Twitter { get; set; }

    public string? Instagram { get; set; }

    public string? Country { get; set; }

    public string? City { get; set; }

    public Guid? ProfilePictureId { get; set; }

    public Guid? GroupId { get; set; }

    public Guid? ProfessionId { get; set; }

    /// <summary>
    /// Same single-string tag field as on creation.
    /// </summary>
    public string? TagIds { get; set; }

    // Commercial qualification.
    public ClientSource Source { get; set; }
    /// <summary>
    /// Pipeline status and follow-up dates are absent here, so an edit sent in this shape does not
    /// carry them.
    /// </summary>
    public decimal? BudgetMin { get; set; }
    public decimal? BudgetMax { get; set; }
    public Crm.PropertyKind? PreferredPropertyKind { get; set; }
    public double? MinSize { get; set; }
    public Guid? PreferredProjectId { get; set; }
    public string? Requirements { get; set; }
}
