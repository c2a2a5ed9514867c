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

namespace CytaVex.Apps.Views.Home;

public partial class MasterPage : ReactiveWindow<MasterPageViewModel>, IScreen
{
    public MasterPage()
    {
        InitializeComponent();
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

    private static string Localize(string key) => CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[key];
}
