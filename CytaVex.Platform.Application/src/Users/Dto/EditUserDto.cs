/*
 * Carries one user's editable fields, keyed by Id, with the profile picture held both as a file id
 * and as raw bytes.
 */
using CytaVex.Enums;

namespace CytaVex.Users.Dto;

/// <summary>
/// The editable details of a user; null RoleNames keeps its roles.
/// </summary>
public class EditUserDto
{
    public long Id { get; set; }
    public string UserName { get; set; }
    public string Name { get; set; }
    public string Surname { get; set; }
    /// <summary>
    /// Set on its own here; nothing in this class builds it from Name and Surname.
    /// </summary>
    public string FullName { get; set; }
    public string EmailAddress { get; set; }
    public bool IsActive { get; set; }
    public string PhoneNo { get; set; }
    public Sex Sex { get; set; }
    public Language Language { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public Guid? ProfilePictureId { get; set; }
    public byte[] ProfileImage { get; set; }
    public string[] RoleNames { get; set; }
}
