using CytaVex.Domain;
using CytaVex.Enums;

namespace CytaVex.Users.Dto;

/// <summary>
/// A user as the screens show it, with the names of its roles.
/// </summary>
public class UserDto : EntityDto<long>
{
    public string UserName { get; set; }
    public string Name { get; set; }
    public string Surname { get; set; }
    /// <summary>Name and surname, filled when the user is read.</summary>
    public string FullName { get; set; }
    public string EmailAddress { get; set; }
    public bool IsActive { get; set; }
    public string PhoneNo { get; set; }
    public Sex Sex { get; set; }
    public Language Language { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public DateTime CreationTime { get; set; }
    public Guid? ProfilePictureId { get; set; }
    /// <summary>A picture chosen on screen, before it is stored as a file.</summary>
    public byte[] ProfileImage { get; set; }
    public string[] RoleNames { get; set; }
    /// <summary>Only set when a screen sends a password along; never read back.</summary>
    public string Password { get; set; }
}
