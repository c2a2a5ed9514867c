namespace CytaVex.Repositories.Authentication.Dto;

/// <summary>
/// A user reference carrying only the id and a name.
/// </summary>
public class UserShortDto
{
    public long Id { get; set; }
    public string Name { get; set; }
}
