/*
 * Stores one client (a person or a legal entity) as a company-scoped row in the Client table of
 * the clients schema, along with contact details, CRM follow-up, legal identifiers and a
 * structured property need. FullName and the card-facing aliases are computed on each read from
 * stored fields, so they never hold their own copy. Group, Profession and ClientStats are optional
 * links held through navigations.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Agenda;
using CytaVex.Company;
using CytaVex.Crm;
using CytaVex.Enums;
using CytaVex.Listings;
using CytaVex.Projects;
using CytaVex.Suppliers;

namespace CytaVex.Clients;

[Table("Client", Schema = "clients")]
public class Client : CompanyEntityBase<Guid>
{
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    /// <summary>
    /// FullName is rebuilt by ClientNaming.DisplayName from PartyType, LegalName, FirstName and
    /// LastName each time it is read, so changing any of those four changes it at once.
    /// </summary>
    public string? FullName => ClientNaming.DisplayName(PartyType, LegalName, FirstName, LastName);
    public Sex Sex { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Address { get; set; }
    public DateOnly? BirthDate { get; set; }
    public string? BirthPlace { get; set; }

    /// <summary>Type de tiers — Natural / LegalEntity. Détermine l'usage de LegalName.</summary>
    public ClientPartyType PartyType { get; set; }
    /// <summary>Raison sociale (personne morale). Renseigné quand PartyType = LegalEntity.</summary>
    public string? LegalName { get; set; }
    /// <summary>Représentant légal (personne morale).</summary>
    public string? LegalRepresentative { get; set; }
    /// <summary>
    /// True only when PartyType is LegalEntity; a Natural client gives false.
    /// </summary>
    public bool IsLegalEntity => PartyType == ClientPartyType.LegalEntity;

    public virtual ClientStats? ClientStats { get; set; }
    public List<Apartment>? Apartments { get; set; }
    public List<Premise>? Premises { get; set; }
    public List<Parking>? Parkings { get; set; }
    /// <summary>
    /// Agendas, Listings and Interactions start as empty lists, so items can be added to a new
    /// client directly, while the apartment, premise, parking, supplier and cancelled lists start
    /// as null.
    /// </summary>
    public ICollection<Agenda.Agenda>? Agendas { get; set; } = new List<Agenda.Agenda>();
    public ICollection<Listing>? Listings { get; set; } = new List<Listing>();
    public string? SecondPhone { get; set; }
    public string? Country { get; set; }
    public string? Facebook { get; set; }
    public string? Instagram { get; set; }
    public string? Twitter { get; set; }
    public string? City { get; set; }
    public Guid? ProfilePictureId { get; set; }
    /// <summary>
    /// GroupId and ProfessionId are nullable, so a client may belong to no group and have no
    /// profession; each pairs with the navigation declared just below it.
    /// </summary>
    [ForeignKey("GroupId")] public virtual Guid? GroupId { get; set; }

    public virtual Group? Group { get; set; }
    [ForeignKey("ProfessionId")] public virtual Guid? ProfessionId { get; set; }

    public virtual Profession? Profession { get; set; }
    public string? TagIds { get; set; }
    public ICollection<Supplier>? Suppliers { get; set; }
    public List<Apartment>? CancelledApartments { get; set; }
    public List<Premise>? CancelledPremises { get; set; }
    public List<Parking>? CancelledParkings { get; set; }
    public ICollection<PartyInteraction>? Interactions { get; set; } = new List<PartyInteraction>();

    // CRM
    public ClientStatus Status { get; set; }
    public ClientSource Source { get; set; }
    public DateTime? NextFollowUpDate { get; set; }
    public DateTime? LastInteractionAt { get; set; }
    // identité légale — optionnelle
    public string? Nif { get; set; }
    public string? Nis { get; set; }
    public string? RegistreCommerce { get; set; }
    // motif de perte
    public LossReason LossReason { get; set; }
    public string? LossNote { get; set; }
    // Besoin structuré
    public decimal? BudgetMin { get; set; }
    public decimal? BudgetMax { get; set; }
    public string? Requirements { get; set; }            // texte libre « besoin »
    public PropertyKind? PreferredPropertyKind { get; set; }
    public double? MinSize { get; set; }
    public Guid? PreferredProjectId { get; set; }

    // Read by the semantic cards (SemanticCardsService): the same values under the card's names,
    // and the identity papers and notes the card carries.
    public string? Name => FullName;
    /// <summary>
    /// Like Name just above, each alias returns the stored property it mirrors (CrNumber gives
    /// RegistreCommerce, Mobile gives Phone), so the card and the entity always agree.
    /// </summary>
    public ClientPartyType ClientTypeKind => PartyType;
    public Sex Gender => Sex;
    public string? CrNumber => RegistreCommerce;
    public string? Mobile => Phone;
    public string? CountryName => Country;
    public string? CityName => City;
    /// <summary>
    /// These three are NotMapped, so they have no column; a value set on an instance is gone once
    /// the client is reloaded.
    /// </summary>
    [NotMapped] public string? NationalId { get; set; }
    [NotMapped] public string? PassportNo { get; set; }
    [NotMapped] public string? Notes { get; set; }
}
