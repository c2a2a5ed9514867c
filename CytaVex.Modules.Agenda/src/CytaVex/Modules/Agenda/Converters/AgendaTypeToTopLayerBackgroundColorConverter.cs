using CytaVex.Agenda;

namespace CytaVex.Modules.Agenda.Converters;

/// <summary>
/// Same as <see cref="AgendaTypeToBackgroundColorConverter"/> but resolves
/// the "top layer" brush palette.
/// </summary>
public class AgendaTypeToTopLayerBackgroundColorConverter : AgendaTypeToBackgroundColorConverter
{
    /// <summary>
    /// Each key needs a matching resource; a missing one renders that type transparent rather than
    /// falling back to the base palette.
    /// </summary>
    protected override string KeyFor(AgendaType agendaType) => agendaType switch
    {
        AgendaType.VisitProject => "AgendaVisitProjectTopBrush",
        AgendaType.Payment => "AgendaPaymentTopBrush",
        AgendaType.DeskVisit => "AgendaDeskVisitTopBrush",
        AgendaType.SAV => "AgendaSavTopBrush",
        AgendaType.Absence => "AgendaAbsenceTopBrush",
        _ => "AgendaOtherTopBrush"
    };
}
