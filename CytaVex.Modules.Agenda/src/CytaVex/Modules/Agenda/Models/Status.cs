/*
 * Entry severities: ColorConverter colors each one, leaving None transparent.
 */
namespace cytaVex.Modules.Agenda.Models
{
    public enum Status
    {
        None,
        Information,
        Warning,
        Error
    }
}
