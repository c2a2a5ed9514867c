namespace CytaVex.Modules.Legal.ViewModels;

using System.Linq;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Legal;

/// <summary>
/// Einzelner Eintrag im Notar-Verzeichnis.
/// </summary>
/// <param name="dto">Domainmodell des Notars.</param>
public sealed class NotaryRow(NotaryDto dto)
{
    /// <summary>
    /// Domainmodell des Notars.
    /// </summary>
    public NotaryDto Dto { get; } = dto;

    /// <summary>
    /// Name des Notars.
    /// </summary>
    public string Name { get; } = dto.Name;

    /// <summary>
    /// Kompakte Zusatzangaben (Kanzlei · Telefon · E-Mail).
    /// </summary>
    public string Details { get; } =
        string.Join(" · ", new[] { dto.Office, dto.Phone, dto.Email }.Where(part => !string.IsNullOrWhiteSpace(part)));

    /// <summary>
    /// <see langword="true"/> wenn der Datensatz Zusatzangaben enthält.
    /// </summary>
    public bool HasDetails => !string.IsNullOrEmpty(this.Details);

    /// <summary>
    /// <see langword="true"/> wenn der Notar im Verzeichnis geführt wird.
    /// </summary>
    public bool IsActive { get; } = dto.IsActive;

    /// <summary>
    /// Statuslabel (aktiv/inaktiv) gemäß UI-Sprache.
    /// </summary>
    public string ActiveLabel { get; } = LanguageLocalizer.Instance[dto.IsActive ? "NotaryActive" : "NotaryInactive"];
}
