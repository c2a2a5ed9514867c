using System;
using System.Globalization;
using System.Windows;
using CytaVex.Installer.Core;
using CytaVex.Installer.Shared;

namespace CytaVex.ServerTray
{
    /// <summary>
    /// The tray program: one copy per session, living in the notification area until Quit. A
    /// second launch (the Start menu or desktop shortcut) opens the running copy's menu instead.
    /// </summary>
    public partial class App : Application
    {
        private const string InstanceName = "CytaVexServerTray";

        private SingleInstance _instance;
        private TrayIcon _tray;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Loc.UseCulture(CultureInfo.CurrentUICulture);
            _instance = SingleInstance.Claim(InstanceName,
                () => Dispatcher.BeginInvoke(new Action(() => _tray?.Reveal())));
            if (!_instance.IsFirst)
            {
                Shutdown();
                return;
            }
            TrayLog.Line("démarrage de la surveillance");
            _tray = new TrayIcon();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _tray?.Dispose();
            _instance?.Dispose();
            base.OnExit(e);
        }
    }
}
