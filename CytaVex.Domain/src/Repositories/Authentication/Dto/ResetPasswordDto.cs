namespace CytaVex.Repositories.Authentication.Dto;

/// <summary>
/// An administrator sets a user's new password, confirming with their own password.
/// </summary>
public class ResetPasswordDto
{
    public long UserId { get; set; }
    public string AdminPassword { get; set; }
    public string NewPassword { get; set; }
}
