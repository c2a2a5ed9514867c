using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Apps.ViewModels.Home;
using ReactiveUI.Validation.Extensions;
using System.Reactive.Linq;

namespace CytaVex.Apps.Views.Home;

public partial class MasterPage : ReactiveWindow<MasterPageViewModel>, IScreen
{
    public MasterPage()
    {
        InitializeComponent();
        // The favourite and recent rows are built in code (CreateEntityRow), in their own panel.
        foreach (var list in new[] { FavoritesList, RecentsList })
        {
            list.ItemsPanel = new Avalonia.Controls.Templates.FuncTemplate<Panel>(() => (Panel)CreateEntityItemsPanel());
            list.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<CytaVex.Apps.Models.SearchTypeDefinitionBase>(
                (item, _) => CreateEntityRow(item));
        }
        // The search results open under the search box while it has the focus, and close when a
        // result is chosen (the view model asks the box to let go of the focus) or on Escape.
        SearchTextBox.GotFocus += (_, _) => SearchPopup.IsOpen = true;
        SearchTextBox.KeyDown += (_, e) =>
        {
            if (e.Key != Key.Escape) return;
            ViewModel?.SearchVm.ClearSearchStuff();
            e.Handled = true;
        };
        this.WhenAnyValue(page => page.ViewModel).WhereNotNull().Subscribe(viewModel =>
            viewModel.UnFocusSearchTextBoxEvent += (_, _) =>
            {
                SearchPopup.IsOpen = false;
                Focus();
            });
        // Closing the shell ends the application, unless it is being replaced (sign-out, a new
        // sign-in), when its replacer lowers the flag first.
        Closed += (_, _) =>
        {
            if (IsAppExitOnClose && Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
                desktop.Shutdown();
        };
    }

    public bool IsAppExitOnClose { get; set; } = true;

    public RoutingState Router => ViewModel?.Router;

    /// <summary>Ctrl+K the search, Ctrl+J the assistant, Ctrl+1..9 the Nth page of the menu.</summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Handled || ViewModel is null || (e.KeyModifiers & (KeyModifiers.Control | KeyModifiers.Meta)) == 0) return;
        if (e.Key == Key.K) SearchTextBox.Focus();
        else if (e.Key == Key.J) _ = ViewModel.OpenAiAssistantAsync();
        else if (e.Key is >= Key.D1 and <= Key.D9) ViewModel.NavigateToMenuNumber(e.Key - Key.D0);
        else return;
        e.Handled = true;
    }

    private static string Localize(string key) => CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[key];
}
