using System;

namespace CytaVex.Domain;

/// <summary>
/// Base of the DTOs that carry an entity's key and its concurrency token back to the client.
/// </summary>
public class EntityDto<TKey> : IEntityDto<TKey>, IHasConcurrencyToken
{
    public TKey Id { get; set; }

    /// <summary>
    /// The token the client received; send it back unchanged so a stale edit is detected.
    /// </summary>
    public byte[] RowVersion { get; set; }

    public EntityDto()
    {
    }

    public EntityDto(TKey id)
    {
        Id = id;
    }
}

/// <summary>
/// A DTO that also carries when and by whom its entity was created.
/// </summary>
public class CreationAuditedEntityDto<TKey> : EntityDto<TKey>
{
    public DateTime CreationTime { get; set; }
    public long? CreatorUserId { get; set; }
}

/// <summary>
/// A DTO that carries the full audit trail of its entity (creation, modification, deletion).
/// </summary>
public class FullAuditedEntityDto<TKey> : CreationAuditedEntityDto<TKey>
{
    public DateTime? LastModificationTime { get; set; }
    public long? LastModifierUserId { get; set; }
    public bool IsDeleted { get; set; }
    public long? DeleterUserId { get; set; }
    public DateTime? DeletionTime { get; set; }
}
