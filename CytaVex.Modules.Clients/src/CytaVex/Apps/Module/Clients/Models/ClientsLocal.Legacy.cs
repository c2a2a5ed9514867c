/*
 * Holds one client's editable details as a ReactiveUI object. Every property except Id raises
 * change notifications through the Fody [Reactive] weaver. DataAnnotations attributes attach
 * required and format rules to the name, phone and email fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;

namespace cytaVex.apps.Module.Clients.Models;

public class ClientsLocal : ReactiveUI.ReactiveObject
{
    /// <summary>
    /// Id is a plain auto-property, so assigning it raises no property-changed notification, unlike
    /// the other members.
    /// </summary>
    public System.Guid Id { get; set; }

    [Required(ErrorMessage = "First name is required.")]
    [Reactive]
    public string FirstName { get; set; }

    [Required(ErrorMessage = "Last name is required.")]
    [Reactive]
    public string LastName { get; set; }

    [Required(ErrorMessage = "Phone number is required.")]
    [Phone(ErrorMessage = "Please enter a valid phone number.")]
    [Reactive]
    public string Phone { get; set; }

    /// <summary>
    /// Email has no Required attribute, and EmailAddressAttribute accepts null, so a null email
    /// passes validation.
    /// </summary>
    [EmailAddress(ErrorMessage = "Please enter a valid email address.")]
    [Reactive]
    public string Email { get; set; }

    [Reactive] public string Address { get; set; }

    [Reactive] public DateOnly? BirthDate { get; set; }

    [Reactive] public string BirthPlace { get; set; }

    [Reactive] public string SecondPhone { get; set; }

    [Reactive] public string Facebook { get; set; }

    [Reactive] public string Twitter { get; set; }

    [Reactive] public string Instagram { get; set; }

    [Reactive] public Guid? CountryId { get; set; }

    [Reactive] public double Payment { get; set; }
    [Reactive] public bool IsChecked { get; set; }
    [Reactive] public string City { get; set; }
    [Reactive] public Guid? ProfilePictureId { get; set; }

    [Reactive] public Guid? GroupId { get; set; }

    [Reactive] public Guid? ProfessionId { get; set; }

    /// <summary>
    /// TagIds starts as null, so code reading it must handle that before enumerating.
    /// </summary>
    [Reactive] public List<Guid> TagIds { get; set; }
}
