/*
 * Carries a new account into creation, where it is mapped onto a user; Password is passed to the
 * user manager, and RoleNames, when not null, set its roles.
 */
using CytaVex.Enums;

namespace CytaVex.Users.Dto;

/// <summary>
/// A new user, with its first password and its roles.
/// </summary>
public class CreateUserDto
{
    public string UserName { get; set; }
    public string Name { get; set; }
    public string Surname { get; set; }
    public string EmailAddress { get; set; }
    /// <summary>
    /// A new user starts active unless the caller sends false.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public string PhoneNo { get; set; }
    public Sex Sex { get; set; }
    public Language Language { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public Guid? ProfilePictureId { get; set; }
    public string[] RoleNames { get; set; }
    public string Password { get; set; }
}
