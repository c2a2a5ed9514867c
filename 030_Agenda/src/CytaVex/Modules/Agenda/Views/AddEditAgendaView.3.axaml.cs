using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Agenda.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Agenda.Views;

public partial class AddEditAgendaView : ReactiveUserControl<AddEditAgendaViewModel>
{
    #region Constructor

    public AddEditAgendaView()
    {
        // Loads the paired markup; without it the view has no content.
        AvaloniaXamlLoader.Load(this);
    }

    #endregion Constructor
}
