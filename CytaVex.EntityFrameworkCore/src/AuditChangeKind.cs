/*
 * Three values naming a kind of change: created, updated or deleted.
 */
namespace CytaVex.EntityFrameworkCore
{
    public enum AuditChangeKind
    {
        Created,
        Updated,
        Deleted,
    }
}
