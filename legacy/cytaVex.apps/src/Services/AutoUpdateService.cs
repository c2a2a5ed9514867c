/*
 * Checks for application updates through NetSparkle and, when one is available, shows its update
 * window. The updater is built once, when the singleton is constructed, and is configured only on
 * Windows. On every other platform it stays null, and update checks return at once.
 * CheckForUpdates may change the installer arguments on that shared updater before it shows the
 * UI.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Abp.Dependency;
using Avalonia.Threading;
using cytaVex.Core;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;
using NetSparkleUpdater.SignatureVerifiers;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.UI.Avalonia;

namespace cytaVex.apps.Services;

public class AutoUpdateService : ISingletonDependency
{
    private SparkleUpdater? _sparkle;
    private readonly Log _logger;

    public AutoUpdateService()
    {
        this._sparkle = GetSparkleUpdater();
        _logger = IocManager.Instance.Resolve<Log>();
    }

    /// <summary>
    /// Chooses the updater by operating system. Only Windows gets one, and the null result on other
    /// systems is what makes CheckForUpdates do nothing there.
    /// </summary>
    private static SparkleUpdater? GetSparkleUpdater()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return GetSparkleUpdaterForWindows();
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return null;
        }

        return null;
    }

    private static SparkleUpdater GetSparkleUpdaterForWindows()
    {
        // Downloads are checked with Ed25519 against the named public key file, but the appcast
        // itself is not verified. The application restarts after installing.
        return new SparkleUpdater(
            $"http://updates.example//appcast.xml",
            new Ed25519Checker(SecurityMode.OnlyVerifySoftwareDownloads, null, "NetSparkle_Ed25519.pub")
        )
        {
            UIFactory = new UIFactory(),
            RelaunchAfterUpdate = true,
            CustomInstallerArguments = "/quiet /norestart -au"
        };
    }

    private static SparkleUpdater GetSparkleUpdaterForMacOS()
    {
        return new SparkleUpdater(
                "http://localhost:8080/appcast.xml",
                new Ed25519Checker(SecurityMode.OnlyVerifySoftwareDownloads, null, "NetSparkle_Ed25519.pub")
            ) {
                UIFactory = new UIFactory(),
                RelaunchAfterUpdate = true,
                CustomInstallerArguments = "--quiet --norestart -au"
            };
    }


    public async Task CheckForUpdates()
    {
        if (this._sparkle is null)
        {
            return;
        }
        var real = await _sparkle.CheckForUpdatesQuietly(false);
        if (real?.Status == UpdateStatus.UpdateAvailable)
        {
            var downloadLink = real.Updates.FirstOrDefault()?.DownloadLink;
            
            // Only the first listed update is inspected. A link whose file name ends in .msi, such
            // as one ending in setup.msi, switches to passive installer arguments, and that change
            // stays on the shared updater for later installs.
            if (!string.IsNullOrWhiteSpace(downloadLink) && Path.GetFileName(downloadLink).EndsWith(".msi"))
            {
                this._sparkle.CustomInstallerArguments = "/passive /norestart";
            }

            this._sparkle.ShowUpdateNeededUI(false);
        }
    }
}
