/*
 * Input model for saving a construction task, with validation attributes on the title and a row
 * version exposed through IHasConcurrencyToken.
 */
#region Usings

using System.ComponentModel.DataAnnotations;

using CytaVex.Domain;
#endregion

namespace CytaVex.Chantier;

public sealed class SaveConstructionTaskDto : IHasConcurrencyToken
{
    /// <summary>
    /// Required rejects null, empty and whitespace-only titles by default, and MaxLength limits the
    /// title to 200 characters.
    /// </summary>
    [Required]
    [MaxLength(200)]
    public string Title { get; set; } = string.Empty;

    public string? Description { get; set; }
    /// <summary>
    /// Priority defaults to Important when the caller sends none.
    /// </summary>
    public ConstructionTaskPriority Priority { get; set; } = ConstructionTaskPriority.Important;
    public long? AssigneeUserId { get; set; }
    public Guid? SupplierId { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    /// <summary>
    /// May be null, and nothing here removes duplicate ids.
    /// </summary>
    public List<Guid>? BlockedByTaskIds { get; set; }
    public byte[] RowVersion { get; set; }
    public Guid Id { get; set; }
    public Guid PhaseId { get; set; }
}
