using System;
using CytaVex.Files.Dtos;
namespace CytaVex.Files;
/// <summary>
/// Counts from one pass over the stranded files, taken on this machine.
/// </summary>
public sealed record RepatriationResultDto(int Moved, int NotHere, int Failed);

public class StrandedFileDto
{
    public Guid Id { get; set; }

    /// <summary>Vrai si le fichier est présent, à son chemin d'origine, sur cette machine.</summary>
    public bool IsOnThisMachine { get; set; }

    /// <summary>Non nul, le fichier est signalé perdu.</summary>
    public DateTime? LostAt { get; set; }

    /// <summary>Retrouver de quel fichier il s'agit.</summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Stored file name; Name falls back to it when blank.
    /// </summary>
    public string FileName { get; set; } = string.Empty;

    public long Length { get; set; }

    /// <summary>Le dossier auquel il appartient.</summary>
    public Enums.Module? Module { get; set; }
    /// <summary>
    /// The record within Module that the file belongs to.
    /// </summary>
    public Guid? ModuleId { get; set; }

    public DateTime CreationTime { get; set; }

    /// <summary>Le chemin d'origine du fichier sur la machine d'où il a été déposé.</summary>
    public string Path { get; set; } = string.Empty;
    /// <summary>
    /// Creator's name and surname, or empty when unknown.
    /// </summary>
    public string DepositedBy { get; set; } = string.Empty;
}
