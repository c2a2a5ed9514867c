/*
 * Hosts the main window with a custom title bar, applying the saved language and creating its view
 * model when it is built. Dragging the title bar moves the window, and a double-click switches
 * between maximized and normal. One click handler serves the minimize, maximize and close buttons,
 * telling them apart by their Tag. Every switch between maximized and normal also sets CanResize
 * and the corner radius of MainBorder and its "TitleTopBorder" child. Closing the window clears
 * WindowBase.MasterPage.
 */
using System.Reactive;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using cytaVex.apps.MVVM;
using cytaVex.apps.ViewModels.Home;
using cytaVex.Core;
using ReactiveUI;

namespace cytaVex.apps.Views.Home;

public partial class MasterPage : ReactiveWindow<MasterPageViewModel>, IScreen
{
    public MasterPage()
    {
        // The stored setting is cast to Language and applied before InitializeComponent builds the
        // XAML.
        LanguageManager.SwitchLanguage((Language)Settings.Default.Language, false, false);
        InitializeComponent();
        //MasterPageViewModel creation here
        ViewModel = new MasterPageViewModel();
        // Runs on every close path, not only the close button, so the shared WindowBase.MasterPage
        // reference is always cleared.
        Closing += async (s, e) =>
        {
            WindowBase.MasterPage = null;
        };
    }

    #region TitleBar

    private void TitleBar_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
#pragma warning disable CA1416
        var point = e.GetCurrentPoint(this);
        if (point.Properties.IsLeftButtonPressed)
        {
            // A single click starts a drag move; a click count of two or more toggles the window
            // state instead.
            if (e.ClickCount == 1)
            {
                BeginMoveDrag(e);
            }
            else
            {
                if (WindowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Normal;
                    CanResize = true;

                    (sender as Border)!.Cursor = new Cursor(StandardCursorType.Arrow);

                    // Normal windows get 10-pixel rounded corners and can be resized, while
                    // maximized windows get square corners and CanResize is false.
                    const int RadiusCorner = 10;
                    var r = new CornerRadius(RadiusCorner);
                    MainBorder.CornerRadius = r;
                    MainBorder.GetControl<Border>("TitleTopBorder").CornerRadius = r;
                }
                else
                {
                    WindowState = WindowState.Maximized;

                    (sender as Border)!.Cursor = new Cursor(StandardCursorType.Arrow);

                    CanResize = false;
                    MainBorder.CornerRadius = new CornerRadius(0);
                    MainBorder.GetControl<Border>("TitleTopBorder").CornerRadius = new CornerRadius(0);
                }
            }
        }
#pragma warning restore CA1416
    }

    /// <summary>
    /// Records in the view model whether the window is maximized before any button changes the
    /// state.
    /// </summary>
    private void OnSaveMinimizeAndRestore(object? sender, RoutedEventArgs e)
    {
#pragma warning disable CA1416

        // save that we were maximized so we can restore after minimize
        if (WindowState is WindowState.Maximized)
        {
            ViewModel!.WasMaximized = true;
        }
        else
        {
            ViewModel!.WasMaximized = false;
        }

        // One handler is wired to several buttons, so the button's Tag decides which action runs.
        if (e.Source is Button { Tag: "MinimizeButton" })
        {
            WindowState = WindowState.Minimized;
        }

        if (e.Source is Button { Tag: "MaximizeButton" })
        {
            if (ViewModel.WasMaximized && WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Maximized;
                return;
            }

            // From maximized or minimized the window goes back to normal with rounded corners;
            // from normal it maximizes with square corners.
            if (WindowState == WindowState.Maximized || WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
                CanResize = true;

                const int RadiusCorner = 10;
                var r = new CornerRadius(RadiusCorner);
                MainBorder.CornerRadius = r;
                MainBorder.GetControl<Border>("TitleTopBorder").CornerRadius = r;
            }
            else
            {
                WindowState = WindowState.Maximized;

                CanResize = false;
                MainBorder.CornerRadius = new CornerRadius(0);
                MainBorder.GetControl<Border>("TitleTopBorder").CornerRadius = new CornerRadius(0);
            }
        }

        if (e.Source is Button { Tag: "CloseButton" })
        {
            // Direct closing
            WindowBase.MasterPage = null;
            this.Close();
        }
#pragma warning restore CA1416
    }

    #endregion

    #region navigation

    /// <summary>
    /// Store old selected page, in order to close or leave it if needed
    /// </summary>
    private string? oldSelectedViewModel = null;
    #endregion

}
