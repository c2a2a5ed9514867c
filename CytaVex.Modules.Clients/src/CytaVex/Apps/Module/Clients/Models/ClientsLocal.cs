/*
 * Holds one client's editable fields as ReactiveUI properties that raise change notifications,
 * together with the Id and RowVersion required by IHasConcurrencyToken. IsLegalEntity decides
 * which name fields are required: Validate checks LegalName for a legal entity, and FirstName and
 * LastName for a person. Phone and Email are checked separately through data-annotation
 * attributes. PartyType is a second view of IsLegalEntity rather than stored state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Domain;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ValidationResult = System.ComponentModel.DataAnnotations.ValidationResult;

namespace CytaVex.Apps.Module.Clients.Models;

public class ClientsLocal : ReactiveObject, IValidatableObject, IHasConcurrencyToken
{
    public Guid Id { get; set; }
    public byte[]? RowVersion { get; set; }

    [Reactive]
    public string FirstName { get; set; }

    [Reactive]
    public string LastName { get; set; }

    [Reactive]
    public bool IsLegalEntity { get; set; }

    /// <summary>
    /// PartyType has no backing field and maps onto IsLegalEntity, so it raises no change
    /// notification of its own. Setting LegalEntity makes IsLegalEntity true, and setting any other
    /// value makes it false.
    /// </summary>
    public ClientPartyType PartyType
    {
        get => IsLegalEntity ? ClientPartyType.LegalEntity : ClientPartyType.Person;
        set => IsLegalEntity = value == ClientPartyType.LegalEntity;
    }

    [Reactive]
    public string? LegalName { get; set; }

    [Reactive]
    public string? LegalRepresentative { get; set; }

    [Reactive]
    public string? Nif { get; set; }

    [Reactive]
    public string? Nis { get; set; }

    [Reactive]
    public string? RegistreCommerce { get; set; }

    /// <summary>
    /// Validate is an iterator, so errors are produced as the caller enumerates them. Each error
    /// names its member so a form can attach it to the matching field. A person with both names
    /// blank yields two errors, and a legal entity with a blank LegalName yields one.
    /// Whitespace-only text counts as blank.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (IsLegalEntity)
        {
            if (string.IsNullOrWhiteSpace(LegalName))
                yield return new ValidationResult("Legal name is required.", new[] { nameof(LegalName) });
        }
        else
        {
            // The person-name checks run only when IsLegalEntity is false, so a legal entity may
            // leave FirstName and LastName empty.
            if (string.IsNullOrWhiteSpace(FirstName))
                yield return new ValidationResult("First name is required.", new[] { nameof(FirstName) });

            if (string.IsNullOrWhiteSpace(LastName))
                yield return new ValidationResult("Last name is required.", new[] { nameof(LastName) });
        }
    }

    /// <summary>
    /// Phone is required for both party types, unlike the names checked in Validate.
    /// </summary>
    [Reactive]
    [Required(ErrorMessage = "Phone number is required.")]
    [Phone(ErrorMessage = "Please enter a valid phone number.")]
    public string Phone { get; set; }

    /// <summary>
    /// Email has no Required attribute, and EmailAddressAttribute accepts null, so a missing email
    /// passes.
    /// </summary>
    [Reactive]
    [EmailAddress(ErrorMessage = "Please enter a valid email address.")]
    public string Email { get; set; }

    [Reactive]
    public string Address { get; set; }

    [Reactive]
    public DateOnly? BirthDate { get; set; }

    [Reactive]
    public string BirthPlace { get; set; }

    [Reactive]
    public string SecondPhone { get; set; }

    [Reactive]
    public string Facebook { get; set; }

    [Reactive]
    public string Twitter { get; set; }

    [Reactive]
    public string Instagram { get; set; }

    [Reactive]
    public string Country { get; set; }

    [Reactive]
    public double Payment { get; set; }

    [Reactive]
    public bool IsChecked { get; set; }

    [Reactive]
    public string City { get; set; }

    // --- Profile & groups ---
    [Reactive]
    public Guid? ProfilePictureId { get; set; }

    [Reactive]
    public Guid? GroupId { get; set; }

    [Reactive]
    public Guid? ProfessionId { get; set; }

    [Reactive]
    public List<Guid>? TagIds { get; set; }

    // --- Source ---
    [Reactive]
    public ClientSource? Source { get; set; }

    // --- PreferenceProfile ---
    [Reactive]
    public decimal? BudgetMin { get; set; }

    [Reactive]
    public decimal? BudgetMax { get; set; }

    [Reactive]
    public PropertyKind? PreferredPropertyKind { get; set; }

    [Reactive]
    public double? MinSize { get; set; }

    [Reactive]
    public Guid? PreferredProjectId { get; set; }

    [Reactive]
    public string Requirements { get; set; }
}
