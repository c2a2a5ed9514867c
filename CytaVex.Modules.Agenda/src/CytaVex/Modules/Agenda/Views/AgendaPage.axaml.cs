/*
 * Reactive code-behind for the agenda page, typed to AgendaViewModel; construction loads its
 * markup.
 */
using Avalonia.ReactiveUI;
using cytaVex.Modules.Agenda.ViewModels;

namespace cytaVex.Modules.Agenda.Views
{
    public partial class AgendaPage : ReactiveUserControl<AgendaViewModel>
    {
        public AgendaPage()
        {
            InitializeComponent();
        }
    }
}
