/*
 * Lists the four kinds an audit row can be: created, updated, deleted, or a generic action.
 */
namespace CytaVex.Modules.Settings.ViewModels.Tabs.LogsViewModels
{
    public enum AuditRowKind
    {
        Created,
        Updated,
        Deleted,
        Action
    }
}
