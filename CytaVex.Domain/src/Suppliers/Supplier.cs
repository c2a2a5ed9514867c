/*
 * Holds a supplier's record: contact details, address, social links, tax identifiers, bank
 * accounts, linked clients, categories and project entries. It also carries the supplier CRM
 * fields for status, follow-up, rating, payment terms and interactions. A few read-only aliases
 * and unmapped properties expose these values under the names that the semantic cards read.
 */
using CytaVex.Clients;
using CytaVex.Company;
using CytaVex.Crm;
using CytaVex.Files;
using CytaVex.Finance;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Suppliers;

[Table("Supplier", Schema = "suppliers")]
public class Supplier : CompanyEntityBase<Guid>
{

    // Informations de base
    public string CompanyName { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string? Fax { get; set; }
    public string Website { get; set; }

    // Adresse
    public string? Country { get; set; }
    public string CompanyAddress { get; set; }
    public string CompanyCity { get; set; }

    // Images
    public Guid? ProfilePictureId { get; set; }

    // Réseaux sociaux
    public string? Facebook { get; set; }
    public string? Instagram { get; set; }
    public string? Twitter { get; set; }

    public Collection<SupplierProject> Projects { get; set; }

    // Relations
    public ICollection<Category> Categories { get; set; }


    // Informations fiscales
    public string TagIds { get; set; }
    public string? Tva { get; set; }
    public bool IsTvaApplicable { get; set; } = false;
    public string? Nis { get; set; }
    /// <summary>
    /// Read back through Cr under the name the semantic cards use.
    /// </summary>
    public string? CompantRegistrationNumber { get; set; }

    public ICollection<BankAccount> BankAccounts { get; set; }

    public ICollection<Client> Clients { get; set; }

    // CRM fournisseurs : cycle de vie, suivi et fiche d'évaluation.
    public SupplierStatus Status { get; set; }
    public DateTime? NextFollowUpDate { get; set; }
    public DateTime? LastInteractionAt { get; set; }
    public int? Rating { get; set; }
    public int? PaymentTermsDays { get; set; }
    public string? ContractNotes { get; set; }
    /// <summary>
    /// Starts as an empty list, so interactions can be added to a new supplier without a null
    /// check. The other collections here have no initializer.
    /// </summary>
    public ICollection<PartyInteraction> Interactions { get; set; } = new List<PartyInteraction>();

    // Read by the semantic cards (SemanticCardsService).
    public string Name => CompanyName;
    public int? Grade => Rating;
    public string? Cr => CompantRegistrationNumber;
    /// <summary>
    /// NotMapped, so it is not stored with the supplier and stays null unless it is set after
    /// loading.
    /// </summary>
    [NotMapped] public string? TradingName { get; set; }
    [NotMapped] public string? SupplierTypeKind { get; set; }
    [NotMapped] public string? CurrencyKind { get; set; }
    [NotMapped] public string? Nif { get; set; }
}
