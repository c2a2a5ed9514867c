/*
 * Opens the agenda list page in a headless window as the signed-in seeded administrator. It checks
 * that the button captioned with the localized AddAgenda text is effectively visible.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Modules.Agenda.ViewModels;
using CytaVex.Modules.Agenda.Views;
using static CytaVex.Modules.Agenda.Tests.AgendaJobTests;

namespace CytaVex.Modules.Agenda.Tests;

/// <summary>The agenda's add button, for a user holding Permissions.Agendas.Agendas.Create.</summary>
public class AgendaAddButtonTests
{
    [AvaloniaFact]
    public async Task The_add_button_shows_for_the_administrator()
    {
        var list = New<AgendasListViewModel>(await SignedInAsync());
        var window = new Window { Content = new AgendasListPage { DataContext = list, ViewModel = list }, Width = 1200, Height = 800 };
        window.Show();
        await Until(() => list.IsLoaded);
        // Flushes pending dispatcher work after loading, so the visual tree reflects the loaded
        // view model before the button is looked up.
        Dispatcher.UIThread.RunJobs();
        Assert.True(window.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, LanguageLocalizer.Instance["AddAgenda"])).IsEffectivelyVisible);
        window.Close();
    }
}
