using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Tests;
using CytaVex.Modules.Sav.ViewModels;

namespace CytaVex.Modules.Sales.Tests;

/// <summary>What the after-sales panels draw, shown in a window through the program's view registry.</summary>
public class SavScreenTests
{
    // The reserve editor names the severity by its text, not by the enum's bare name
    [AvaloniaFact]
    public async Task The_reserve_editor_names_the_severity_by_its_text()
    {
        await SignedIn.MasterAsync();
        var editor = (AddEditReserveViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditReserveViewModel), new ReserveEditorContext(null));
        var view = (Control)Apps.Startup.AppBootstrapper.Views.TryCreateViewFor(typeof(AddEditReserveViewModel));
        view.DataContext = editor;
        var window = new Window { Content = view, Height = 900 };
        window.Show();
        var minor = LanguageLocalizer.Instance["ReserveSeverity_Minor"];
        for (var i = 0; i < 200 && !(editor.IsLoaded && window.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == minor)); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == minor && t.IsEffectivelyVisible);
        window.Close();
    }
}
