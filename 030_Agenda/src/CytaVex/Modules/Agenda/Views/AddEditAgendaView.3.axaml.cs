using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Agenda.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Agenda.Views;

public partial class AddEditAgendaView : ReactiveUserControl<AddEditAgendaViewModel>
{
}
