namespace CytaVex.Users.Dto;

/// <summary>
/// The language a user picks: "fr" or "en".
/// </summary>
public class ChangeUserLanguageDto
{
    public string LanguageName { get; set; }
}
