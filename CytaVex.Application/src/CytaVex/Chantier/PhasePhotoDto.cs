/*
 * Carries one photo of a construction phase, with its file details, taking date, optional caption
 * and optional raw content.
 */
namespace CytaVex.Chantier;

public sealed class PhasePhotoDto
{
    public Guid Id { get; set; }

    public Guid PhaseId { get; set; }

    public string FileName { get; set; } = string.Empty;

    public string ContentType { get; set; } = string.Empty;

    public Guid FileId { get; set; }

    public DateTime TakenOn { get; set; }

    public string? Caption { get; set; }

    public byte[]? Content { get; set; }
}
