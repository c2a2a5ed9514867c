/*
 * Audit columns: who created, last modified and deleted an entity, and when; only the creation
 * time is non-nullable.
 */
using System;

namespace CytaVex.Domain;

public interface IAuditedEntity
{
    DateTime CreationTime { get; set; }
    long? CreatorUserId { get; set; }
    DateTime? LastModificationTime { get; set; }
    long? LastModifierUserId { get; set; }
    DateTime? DeletionTime { get; set; }
    long? DeleterUserId { get; set; }
}
