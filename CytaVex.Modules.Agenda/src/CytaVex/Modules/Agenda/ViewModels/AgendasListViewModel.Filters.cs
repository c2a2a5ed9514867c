using System.Collections.ObjectModel;
using System.Linq;
using CytaVex.Modules.Agenda.Models;
using ReactiveUI;

namespace CytaVex.Modules.Agenda.ViewModels;

public partial class AgendasListViewModel
{
    /// <summary>
    /// Builds the visible list from the last loaded range: type, agent (the appointment's creator)
    /// and carrier filters, then the day rows or month cells of the current view.
    /// </summary>
    private void ApplyFilters()
    {
        var rows = _loaded.Where(a =>
                (TypeFilter == null || a.AgendaType == TypeFilter)
                && (AgentFilter == null || a.CreatorUserId == AgentFilter.Id)
                && (CarrierFilter == null || a.Carrier == CarrierFilter))
            .ToList();
        foreach (var row in rows)
            row.AgentName = Agents.FirstOrDefault(u => u.Id == row.CreatorUserId)?.FullName;

        ActiveFilterCount = (TypeFilter != null ? 1 : 0) + (AgentFilter != null ? 1 : 0) + (CarrierFilter != null ? 1 : 0);
        Agendas = new ObservableCollection<AgendaModel>(rows);
        this.RaisePropertyChanged(nameof(HasAgendas));
        if (IsDayView) BuildDay(rows);
        if (IsMonthView) BuildMonth(rows);
    }
}
