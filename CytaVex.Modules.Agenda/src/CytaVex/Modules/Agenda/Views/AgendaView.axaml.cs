using Avalonia.ReactiveUI;
using CytaVex.Modules.Agenda.ViewModels;

namespace CytaVex.Modules.Agenda.Views;

public partial class AgendaView : ReactiveUserControl<AgendaViewModel>
{
    public AgendaView()
    {
        InitializeComponent();
    }
}
