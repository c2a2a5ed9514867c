/*
 * Code-behind for a recent-call control whose close tap asks the registered AgendaApp to toggle
 * the control's visibility, doing nothing when no such app is found.
 */
using Avalonia.Input;
using Avalonia.ReactiveUI;
using CytaVex.Apps.SdK.Factories;
using CytaVex.Modules.Agenda.ViewModels;

namespace CytaVex.Modules.Agenda.Views.Components;

public partial class RecentCallManagerControl : ReactiveUserControl<RecentCallViewModel>
{
    public RecentCallManagerControl()
    {
        InitializeComponent();
    }

    private void CloseButtonTap(object sender, TappedEventArgs e)
    {
        var app = TypedApplicationFactory.GetModelApp<Agenda.AgendaApp>();
        app?.ToggleRecentCallControlVisibility();
    }

}
