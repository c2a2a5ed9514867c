using System;
using System.ComponentModel.DataAnnotations;

namespace CytaVex.Domain;

/// <summary>
/// Entity with creation, modification and soft-deletion audit fields and a rowversion token.
/// The DbContext stamps the audit fields on save.
/// </summary>
public abstract class FullAuditedEntity<TKey> : IAuditedEntity, ISoftDelete, IHasConcurrencyToken
{
    [Key]
    public virtual TKey Id { get; set; }

    public DateTime CreationTime { get; set; }
    public long? CreatorUserId { get; set; }
    public DateTime? LastModificationTime { get; set; }
    public long? LastModifierUserId { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime? DeletionTime { get; set; }
    public long? DeleterUserId { get; set; }

    [Timestamp]
    public byte[] RowVersion { get; set; }
}
