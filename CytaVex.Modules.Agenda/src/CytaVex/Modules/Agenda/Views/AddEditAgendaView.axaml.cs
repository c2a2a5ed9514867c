/*
 * Avalonia user control typed to AddEditAgendaViewModel through ReactiveUserControl; its paired
 * markup supplies the layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using CytaVex.Modules.Agenda.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Agenda.Views
{
    public partial class AddEditAgendaView : ReactiveUserControl<AddEditAgendaViewModel>
    {
        /// <summary>
        /// InitializeComponent loads that markup; without it the control shows no content.
        /// </summary>
        public AddEditAgendaView() => InitializeComponent();
    }
}
