/*
 * Lets the user drag the application's main window by pressing on this page; a pointer-pressed
 * handler looks up the desktop main window on the first press, caches it, and starts a window move
 * from that press.
 */
#pragma warning disable 1591

namespace CytaVex.Apps.Views.SplashScreen
{
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Documents;
    using global::Avalonia.Controls.Primitives;
    using global::Avalonia.Data;
    using global::Avalonia.Input;
    using global::Avalonia.Markup.Xaml;
    using global::Avalonia.Markup.Xaml.MarkupExtensions;
    using global::Avalonia.Media;
    using global::Avalonia.Media.Imaging;
    using global::Avalonia.Metadata;
    using global::System;
    using global::System.Diagnostics.CodeAnalysis;
    
    
    public partial class SplashScreenPage : global::Avalonia.Controls.UserControl
    {
        /// <summary>
        /// Null until the first pointer press fills it through SetInitialWindow.
        /// </summary>
        private Avalonia.Controls.Window _initialWindow;
        public SplashScreenPage()
        {
            this.InitializeComponent();
        }

        private void SetInitialWindow()
        {
            // Only a classic desktop lifetime exposes MainWindow, so any other lifetime reaches
            // the exception below.
            var classicDesktopStyleApplicationLifetime =
                Avalonia.Application.Current!.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
    
            if (classicDesktopStyleApplicationLifetime != null)
            {
                _initialWindow = classicDesktopStyleApplicationLifetime.MainWindow;
            }
            else
            {
                throw new Exception("Not able to get parent window");
            }
        }

        private void MoveWindow(object sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            // Deferring the lookup to the first press means construction does not depend on the
            // lifetime.
            if (_initialWindow is null)
                SetInitialWindow();
    
            // BeginMoveDrag takes the press event itself to start the window move.
            _initialWindow.BeginMoveDrag(e);
        }
    }
}

#pragma warning restore 1591
