/*
 * Kinds of site journal line, stored as the fixed values 0 to 2.
 */
namespace CytaVex.Chantier;

public enum SiteJournalLineKind
{
    Work = 0,
    Attendance = 1,
    Incident = 2,
}
