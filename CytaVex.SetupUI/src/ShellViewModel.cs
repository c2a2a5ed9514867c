using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CytaVex.Installer.Core;
using Forms = System.Windows.Forms;
using Wix = WixToolset.BootstrapperApplicationApi;

namespace CytaVex.SetupUI
{
public class ShellViewModel : ObservableObject
{
    // Variables handed to the chain.
    private const string VarInstallSql = "INSTALL_SQL_SERVER_EXPRESS_2022";
    private const string VarConfigureLocalServer = "CONFIGURE_LOCAL_SERVER";
    private const string VarRestartInstance = "SQL_RESTART_INSTANCE";
    private const string VarServiceName = "SQL_SERVICE_NAME";
    private const string VarInstallOllama = "INSTALL_OLLAMA";
    private const string VarInstallAnyDesk = "INSTALL_ANYDESK";
    private const string VarOllamaFolder = "OLLAMA_INSTALL_FOLDER";
    private const string VarRemoveServerComponents = "REMOVE_SERVER_COMPONENTS";
    private const string VarRemoveLocalData = "REMOVE_LOCAL_DATA";
    private const string VarInstanceName = "SQL_INSTANCE_NAME";
    private const string VarSaPassword = "SQL_SA_ACCOUNT_PWD";
    private const string VarSaLogin = "SQL_SA_ACCOUNT_ID";
    private const string VarInstallFolder = "CYTAVEX_DESKTOP_INSTALL_FOLDER";
    private const string VarHasLocalSql = "HAS_LOCAL_SQL";
    private const string VarInstallLanguage = "INSTALL_LANGUAGE";

    // One probe client for the whole life of the bundle.
    private static readonly HttpClient Probe = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };

    private readonly CytaVexBA _ba;
    private MainWindow _window;

    // True while the plan runs — Next is disabled and Cancel only requests.
    private bool _applying;
    // The package that failed, named on the failure page.
    private string _failedPackageId;
    // True when the AI engine was the part that failed, so the summary
    // points at the engine instead of the whole app.
    private bool _aiEngineFailed;

    // Set once a connection test succeeded and the string still matches
    // the current field values — Next refuses otherwise.
    private bool _testedOk;
    private string _testedConnectionString;

    private SetupPage _page = SetupPage.Eula;
    private bool _eulaAccepted;
    private string _installFolder;
    private bool _installLocalSql;
    private bool _useRemoteSql;
    private DetectedAiEngine _localAiEngine;
    private string _instanceName;
    private ServerEntry _selectedEntry;
    private string _selectedServer;
    private bool _windowsAuth;
    private bool _remoteTrustCert;
    private bool _remoteTestedOk;
    private string _remoteTestedConnectionString;

    private bool _isSearching;
    private bool _isTesting;
    private int _progressValue;
    // Uninstall offers to delete the local server bits; they only appear
    // when detection found them on this machine.
    private bool _hasServerComponents;
    private bool _removeServerComponents;
    // The page an install started from — a refused elevation goes back there.
    private SetupPage _pageBeforeInstall = SetupPage.Components;

    // What GitHub says the latest Ollama release is, looked up once when
    // the bundle opens. Null = no connection, use the stable link.
    private OllamaRelease _ollamaRelease;
    private bool _ollamaReleaseChecked;
    private bool _aiEngineDownloadFailed;

    // The two steps only exist when the tool downloads the engine.
    private const string StepAiDownload = "AiDownload";
    private const string StepAiInstall = "AiInstall";

    // A corporate edition that refuses to hold a second login is not a
    // reason to roll back an application that is otherwise installed —
    // so the failure is parked here and shown on the done page instead.
    private string _sqlLoginWarning;

    // What kind of install this is. The app is installed on every machine;
    // the SQL server itself is optional and only belongs on exactly one.
    private bool _isServerRole = true;
    private bool _installOllama = true;
    private bool _installAnyDesk = true;
    private string _ollamaFolder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Ollama");

    private string _detectionSummary = string.Empty;
    private IReadOnlyList<DetectedSqlInstance> _localInstances = new DetectedSqlInstance[0];

    // Shown on the done page when something could not be changed after the
    // install itself succeeded.
    private string _doneNote = string.Empty;

    private string _sqlAdminLogin = "sa";
    private string _saPassword = string.Empty;
    private string _saPasswordConfirm = string.Empty;

    public ObservableCollection<string> Servers { get; } = new ObservableCollection<string>();

    /// <summary>Same list, but each row carries what was found there — a plain
    /// installed server and one where our instance lives are not interchangeable.</summary>
    public ObservableCollection<ServerEntry> ServerEntries { get; } = new ObservableCollection<ServerEntry>();
    private string _sqlLogin = "sa";
    private string _sqlPassword = string.Empty;
    private string _remoteHost = string.Empty;
    private string _remotePort = "1433";
    private string _remoteDatabase = "CytaVexDb";
    private string _remoteLogin = string.Empty;
    private string _remotePassword = string.Empty;
    private string _testStatus = string.Empty;
    private string _validationError = string.Empty;
    private string _progressPackage = Loc.T("Preparing");
    private string _failureMessage = string.Empty;

    // The last error Apply itself reported (EngineError).
    private string _lastEngineError = string.Empty;

    // Uninstall only. On by default — a plain removal takes the
    // application's own data folders with it.
    private bool _removeLocalData = true;

    public RelayCommand NextCommand { get; }
    public RelayCommand BackCommand { get; }
    public RelayCommand CancelCommand { get; }
    public RelayCommand BrowseCommand { get; }
    public RelayCommand BrowseOllamaCommand { get; }
    public RelayCommand RefreshServersCommand { get; }
    public RelayCommand TestConnectionCommand { get; }
    public RelayCommand TestRemoteConnectionCommand { get; }
    public RelayCommand LaunchCommand { get; }
    public RelayCommand UninstallCommand { get; }
    public RelayCommand CloseCommand { get; }

    public ObservableCollection<InstallStep> Steps { get; } = new ObservableCollection<InstallStep>();

    public ShellViewModel(CytaVexBA ba)
    {
        _ba = ba;
        NextCommand = new RelayCommand(GoNext, CanGoNext);
        BackCommand = new RelayCommand(GoBack, () => CanGoBackNow);
        CancelCommand = new RelayCommand(CancelSetup);
        BrowseCommand = new RelayCommand(BrowseFolder);
        BrowseOllamaCommand = new RelayCommand(BrowseOllamaFolder);
        RefreshServersCommand = new RelayCommand(async () => await RefreshServersAsync(), () => !IsSearching);
        TestConnectionCommand = new RelayCommand(async () => await TestConnectionAsync(), () => !IsTesting);
        TestRemoteConnectionCommand = new RelayCommand(async () => await TestRemoteConnectionAsync(), () => !IsTesting);
        LaunchCommand = new RelayCommand(LaunchApp);
        UninstallCommand = new RelayCommand(GoToUninstall);
        CloseCommand = new RelayCommand(() => _ba.ShutdownUi(0));

        InstallFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "CytaVex Desktop");
        InstanceName = "CYTAVEX";
        InstallLocalSql = true;
        _isServerRole = HasLocalSqlOption;

        // Hand the UI language to the chain.
        _ba.EngineApi.SetVariableString(VarInstallLanguage, Loc.Language, false);
    }

    internal void AttachWindow(MainWindow window)
    {
        _window = window;
    }

    public SetupPage Page
    {
        get => _page;
        private set
        {
            Set(ref _page, value);
            Raise(nameof(HeaderTitle));
            Raise(nameof(NextLabel));
            Raise(nameof(CanGoBackNow));
            Raise(nameof(ShowDoneLaunch));
            Raise(nameof(ShowUninstallAction));
        }
    }

    public string ProductVersionLabel
    {
        get
        {
            string v;
            try { v = _ba.EngineApi.GetVariableString("WixBundleVersion"); } catch { v = null; }
            if (string.IsNullOrEmpty(v))
                v = typeof(ShellViewModel).Assembly.GetCustomAttributes(false)
                    .OfType<System.Reflection.AssemblyInformationalVersionAttribute>()
                    .Select(a => a.InformationalVersion).FirstOrDefault();
            return string.IsNullOrEmpty(v) ? string.Empty : Loc.F("VersionLabel", v);
        }
    }

    public string PreviousVersion { get; set; }

    public bool IsUpdate => !string.IsNullOrEmpty(PreviousVersion);

    public string UpdateBanner => IsUpdate ? Loc.F("UpdateBanner", PreviousVersion) : string.Empty;

    public bool EulaAccepted
    {
        get => _eulaAccepted;
        set => Set(ref _eulaAccepted, value);
    }

    public string InstallFolder
    {
        get => _installFolder;
        set => Set(ref _installFolder, value);
    }

    // The server role configures this machine's SQL Server and AI engine;
    // a workstation only connects to a server elsewhere.
    public bool IsServerRole
    {
        get => _isServerRole;
        set
        {
            if (!Set(ref _isServerRole, value))
                return;
            Raise(nameof(IsWorkstationRole));
            Raise(nameof(NextLabel));
            Raise(nameof(AskWhereToInstallAi));
        }
    }

    public bool IsWorkstationRole
    {
        get => !_isServerRole;
        set
        {
            if (value) IsServerRole = false;
        }
    }

    public bool InstallLocalSql
    {
        get => _installLocalSql;
        set
        {
            if (Set(ref _installLocalSql, value))
                Raise(nameof(UseLocalInstance));
        }
    }

    public bool UseLocalInstance
    {
        get => !_installLocalSql;
        set
        {
            if (value) InstallLocalSql = false;
        }
    }

    public bool UseRemoteSql
    {
        get => _useRemoteSql;
        set
        {
            if (Set(ref _useRemoteSql, value))
                Raise(nameof(UseNetworkServer));
        }
    }

    public bool UseNetworkServer
    {
        get => !_useRemoteSql;
        set
        {
            if (value) UseRemoteSql = false;
        }
    }

    public bool HasLocalSqlOption
    {
        get
        {
            try { return _ba.EngineApi.GetVariableString(VarHasLocalSql) == "1"; }
            catch { return true; }
        }
    }

    public bool InstallOllama
    {
        get => _installOllama;
        set
        {
            if (Set(ref _installOllama, value))
            {
                // The folder choice only applies when the tool downloads.
                Raise(nameof(AskWhereToInstallAi));
            }
        }
    }
    public bool InstallAnyDesk
    {
        get => _installAnyDesk;
        set => Set(ref _installAnyDesk, value);
    }

    public bool HasLocalInstance => LocalInstances.Count > 0;

    public string LocalInstanceLabel
    {
        get
        {
            // Say which one — on a machine that already runs several
            // instances the name is what tells them apart.
            return LocalInstances.Count > 0
                ? Loc.F("UseLocalInstanceNamed", string.Join(" · ", LocalInstances.Select(i => i.DataSource)))
                : Loc.T("UseLocalInstance");
        }
    }

    /// <summary>The AI engine found on this machine — answering, registered
    /// or installed on disk. Null when none was found.</summary>
    public DetectedAiEngine LocalAiEngine
    {
        get => _localAiEngine;
        private set
        {
            if (!Set(ref _localAiEngine, value))
                return;
            Raise(nameof(InstallOllamaLabel));
            Raise(nameof(AiEngineAlreadyInstalled));
            Raise(nameof(AskWhereToInstallAi));
            Raise(nameof(AiEngineStatus));
        }
    }

    /// <summary>The AI engine found on the machine that holds the selected
    /// SQL server.</summary>
    public DetectedAiEngine ServerAiEngine { get; private set; }

    public bool AiEngineAlreadyInstalled => LocalAiEngine != null;

    /// <summary>Only ask where the engine goes when this machine has to
    /// get it — an engine already here needs no folder.</summary>
    public bool AskWhereToInstallAi => InstallOllama && !AiEngineAlreadyInstalled;

    /// <summary>What the Configuration page says about the AI engine: what was
    /// found, and what will happen to it.</summary>
    public string AiEngineStatus
    {
        get
        {
            if (LocalAiEngine != null)
            {
                return LocalAiEngine.Version != "?"
                    ? Loc.F("OllamaAlreadyInstalledVersion", LocalAiEngine.Version)
                    : Loc.T("OllamaAlreadyInstalled");
            }

            var status = Loc.T("OllamaNotInstalled");
            if (!_ollamaReleaseChecked)
                return status + " " + Loc.T("OllamaCheckingRelease");

            var size = OllamaDownload.SizeLabel(_ollamaRelease);
            return _ollamaRelease != null && size != null
                ? status + " " + Loc.F("OllamaWillDownload", _ollamaRelease.Version, size)
                : status + " " + Loc.T("OllamaWillDownloadUnknownSize");
        }
    }

    public string OllamaFolder
    {
        get => _ollamaFolder;
        set => Set(ref _ollamaFolder, value);
    }

    public string InstallOllamaLabel => LocalAiEngine != null
        ? Loc.F("ConfigureOllamaInstalled", LocalAiEngine.Version)
        : Loc.T("InstallOllama");

    public string DetectionSummary
    {
        get => _detectionSummary;
        private set => Set(ref _detectionSummary, value);
    }

    public bool HasDetectionSummary => DetectionSummary.Length > 0;

    public IReadOnlyList<DetectedSqlInstance> LocalInstances
    {
        get => _localInstances;
        private set => Set(ref _localInstances, value);
    }

    /// <summary>Shown on the done page — the honest part of the summary: what
    /// could not be done automatically and what the user has to finish.</summary>
    public string DoneNote
    {
        get => _doneNote;
        private set => Set(ref _doneNote, value);
    }

    public bool HasDoneNote => DoneNote.Length > 0;

    public string InstanceName
    {
        get => _instanceName;
        set => Set(ref _instanceName, value);
    }

    /// <summary>The login every client uses to reach a server this tool
    /// creates. Editable because "sa" is refused on a lot of corporate
    /// SQL Server editions.</summary>
    public string SqlAdminLogin
    {
        get => _sqlAdminLogin;
        set
        {
            if (Set(ref _sqlAdminLogin, value))
                Raise(nameof(SqlAdminIsBuiltIn));
        }
    }

    /// <summary>A built-in login already exists on the server — nothing
    /// will be created, only the password will be used.</summary>
    public bool SqlAdminIsBuiltIn => SqlAccount.IsBuiltIn(SqlAdminLogin);

    public string SaPassword
    {
        get => _saPassword;
        set => Set(ref _saPassword, value);
    }

    public string SaPasswordConfirm
    {
        get => _saPasswordConfirm;
        set => Set(ref _saPasswordConfirm, value);
    }

    public ServerEntry SelectedEntry
    {
        get => _selectedEntry;
        set
        {
            if (Set(ref _selectedEntry, value) && value != null)
                SelectedServer = value.DataSource;
        }
    }

    public string SelectedServer
    {
        get => _selectedServer;
        set
        {
            if (Set(ref _selectedServer, value))
            {
                _testedOk = false;
                Raise(nameof(TestStatus));
                Raise(nameof(SelectedServerIsLocal));
                Raise(nameof(SelectedServerIsKnownLocalInstance));
            }
        }
    }

    public bool SelectedServerIsLocal =>
        ServerDetection.IsLocalServer(SelectedServer, Environment.MachineName);

    // Both conditions at once — the selected server is on this PC and is
    // one of the instances detection found here.
    public bool SelectedServerIsKnownLocalInstance
    {
        get
        {
            if (!SelectedServerIsLocal) return false;
            var name = ServerDetection.InstanceOf(SelectedServer);
            foreach (var s in LocalInstances)
                if (string.Equals(s.InstanceName, name, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }
    }

    public bool WindowsAuth
    {
        get => _windowsAuth;
        set
        {
            if (Set(ref _windowsAuth, value))
                _testedOk = false;
        }
    }

    public string SqlLogin
    {
        get => _sqlLogin;
        set
        {
            if (Set(ref _sqlLogin, value))
                _testedOk = false;
        }
    }

    public string SqlPassword
    {
        get => _sqlPassword;
        set
        {
            if (Set(ref _sqlPassword, value))
                _testedOk = false;
        }
    }

    public string RemoteHost
    {
        get => _remoteHost;
        set
        {
            if (!Set(ref _remoteHost, value))
                return;
            _remoteTestedOk = false;
            // Azure forces encryption on, so the trust box does not apply —
            // and this is where we find out which host the user typed.
            Raise(nameof(IsAzureHost));
            Raise(nameof(ShowRemoteTrustOption));
        }
    }

    public string RemotePort
    {
        get => _remotePort;
        set
        {
            if (Set(ref _remotePort, value))
                _remoteTestedOk = false;
        }
    }

    public string RemoteDatabase
    {
        get => _remoteDatabase;
        set
        {
            if (Set(ref _remoteDatabase, value))
                _remoteTestedOk = false;
        }
    }

    public string RemoteLogin
    {
        get => _remoteLogin;
        set
        {
            if (Set(ref _remoteLogin, value))
                _remoteTestedOk = false;
        }
    }

    public string RemotePassword
    {
        get => _remotePassword;
        set
        {
            if (Set(ref _remotePassword, value))
                _remoteTestedOk = false;
        }
    }

    public bool RemoteTrustCert
    {
        get => _remoteTrustCert;
        set
        {
            if (Set(ref _remoteTrustCert, value))
                _remoteTestedOk = false;
        }
    }

    /// <summary>True when the remote host is an Azure SQL server.</summary>
    public bool IsAzureHost => DatabaseHelper.IsAzureHost(RemoteHost);

    public bool ShowRemoteTrustOption => !IsAzureHost;

    public bool IsSearching
    {
        get => _isSearching;
        private set => Set(ref _isSearching, value);
    }

    public bool IsTesting
    {
        get => _isTesting;
        private set => Set(ref _isTesting, value);
    }

    public string TestStatus
    {
        get => _testStatus;
        private set => Set(ref _testStatus, value);
    }

    public string ValidationError
    {
        get => _validationError;
        private set => Set(ref _validationError, value);
    }

    public string ProgressPackage
    {
        get => _progressPackage;
        private set => Set(ref _progressPackage, value);
    }

    public int ProgressValue
    {
        get => _progressValue;
        private set => Set(ref _progressValue, value);
    }

    public string FailureMessage
    {
        get => _failureMessage;
        private set => Set(ref _failureMessage, value);
    }

    public bool CancelRequested { get; private set; }

    public string HeaderTitle
    {
        get
        {
            switch (Page)
            {
                case SetupPage.Eula: return Loc.T("WelcomeTitle");
                case SetupPage.Options: return Loc.T("OptionsTitle");
                case SetupPage.LocalSql: return Loc.T("LocalSqlTitle");
                case SetupPage.PickSql: return Loc.T("PickSqlTitle");
                case SetupPage.RemoteSql: return Loc.T("RemoteSqlTitle");
                case SetupPage.Components: return Loc.T("ComponentsTitle");
                case SetupPage.Progress:
                    return IsUninstall ? Loc.T("UninstallProgressTitle")
                        : IsUpdate ? Loc.T("UpdateProgressTitle")
                        : Loc.T("ProgressTitle");
                case SetupPage.Done:
                    return IsUninstall ? Loc.T("UninstallDoneTitle")
                        : IsUpdate ? Loc.T("UpdateDoneTitle")
                        : Loc.T("DoneTitle");
                case SetupPage.Failed:
                    return IsUninstall ? Loc.T("UninstallFailedTitle")
                        : _failedPackageId != null ? Loc.F("FailedTitlePackage", PackageLabel(_failedPackageId))
                        : Loc.T("FailedTitle");
                case SetupPage.Uninstall: return Loc.T("UninstallTitle");
                case SetupPage.AlreadyInstalled: return Loc.T("AlreadyInstalledTitle");
                default: return string.Empty;
            }
        }
    }

    public string NextLabel
    {
        get
        {
            if (Page == SetupPage.Uninstall) return Loc.T("Uninstall");
            if (Page == SetupPage.Eula && IsUpdate) return Loc.T("Update");
            if (Page == SetupPage.Components) return Loc.T("Install");
            if (Page == SetupPage.LocalSql) return Loc.T("Next");
            // A workstation has nothing left to configure after the
            // connection string — this is where it becomes the install.
            if (Page == SetupPage.PickSql) return IsServerRole ? Loc.T("Next") : Loc.T("Install");
            if (Page == SetupPage.RemoteSql) return Loc.T("Install");
            if (Page == SetupPage.Options && IsUpdate) return Loc.T("Update");
            return Loc.T("Next");
        }
    }

    public bool CanGoBackNow =>
        Page == SetupPage.Options || Page == SetupPage.LocalSql
        || Page == SetupPage.PickSql || Page == SetupPage.RemoteSql
        || Page == SetupPage.Components;

    public bool IsUninstall { get; private set; }

    /// <summary>True when detection found the server configuration packages
    /// on this machine — the component removal then actually has something
    /// to remove.</summary>
    public bool HasServerComponents
    {
        get => _hasServerComponents;
        private set => Set(ref _hasServerComponents, value);
    }

    /// <summary>Uninstall only — whether to delete the local server components.
    /// Off by default.</summary>
    public bool RemoveServerComponents
    {
        get => _removeServerComponents;
        set => Set(ref _removeServerComponents, value);
    }

    /// <summary>Uninstall only — whether to erase the application's own data
    /// folders (AppData\Roaming and AppData\Local). On by default: a plain
    /// removal takes the application and its settings with it.</summary>
    public bool RemoveLocalData
    {
        get => _removeLocalData;
        set => Set(ref _removeLocalData, value);
    }

    public void PackageDetected(string packageId, bool present)
    {
        if (!present)
            return;

        // The server-only MSIs are the ones that actually durably
        // change this machine.
        if (packageId == "SQLServerConfigurationMSI" || packageId == "OllamaConfigurationMSI")
            HasServerComponents = true;
    }

    public bool ShowDoneLaunch =>
        (!IsUninstall && Page == SetupPage.Done) || Page == SetupPage.AlreadyInstalled;
    public bool ShowUninstallAction => Page == SetupPage.AlreadyInstalled;

    public string AlreadyInstalledText => !string.IsNullOrEmpty(InstalledVersion)
        ? Loc.F("AlreadyInstalledTextVersion", InstalledVersion)
        : Loc.T("AlreadyInstalledText");
    public string InstalledVersion { get; private set; }

    public string DoneText => IsUninstall
        ? Loc.T("UninstallDoneText")
        : IsUpdate ? Loc.T("UpdateDoneText") : Loc.T("DoneText");

    public void DetectComplete(int status)
    {
        // Without a full UI there is nobody to ask — plan straight away.
        var headless = _ba.Command.Display != Wix.Display.Full && _ba.Command.Display != Wix.Display.Unknown;
        if (_ba.Command.Action == Wix.LaunchAction.Uninstall)
        {
            IsUninstall = true;
            Raise(nameof(IsUninstall));
            Raise(nameof(ShowDoneLaunch));
            Raise(nameof(DoneText));
            Raise(nameof(HeaderTitle));
            if (headless)
            {
                StartPlan(Wix.LaunchAction.Uninstall);
                return;
            }
            Page = SetupPage.Uninstall;
            return;
        }

        if (headless)
        {
            StartInstallAsync();
            return;
        }

        Raise(nameof(IsUpdate));
        Raise(nameof(UpdateBanner));

        if (IsAlreadyInstalled())
        {
            InstalledVersion = EngineString("WixBundleVersion");
            Raise(nameof(InstalledVersion));
            Raise(nameof(AlreadyInstalledText));
            _ba.Log("this bundle is already installed — offering to launch or remove");
            Page = SetupPage.AlreadyInstalled;
            return;
        }
        Page = SetupPage.Eula;

        DetectServersAsync();
        FetchOllamaReleaseAsync();
    }

    private async Task DetectServersAsync()
    {
        DetectionSummary = Loc.T("DetectingServers");
        Raise(nameof(HasDetectionSummary));

        IReadOnlyList<DetectedSqlInstance> instances = new DetectedSqlInstance[0];
        DetectedAiEngine engine = null;
        try
        {
            instances = await Task.Run(() => ServerDetection.Catalog(Environment.MachineName,
                DatabaseHelper.ReadInstanceIds(),
                DatabaseHelper.ReadInstanceVersion,
                DatabaseHelper.ReadServiceState));
        }
        catch (Exception ex)
        {
            _ba.Log("SQL detection failed: " + ex.Message);
        }

        try
        {
            engine = await DetectLocalAiEngineAsync();
        }
        catch (Exception ex)
        {
            _ba.Log("AI engine detection failed: " + ex.Message);
        }

        LocalInstances = instances;
        Raise(nameof(SelectedServerIsKnownLocalInstance));
        Raise(nameof(HasLocalInstance));
        Raise(nameof(LocalInstanceLabel));
        LocalAiEngine = engine;

        _ba.Log($"Detected {instances.Count} SQL instance(s), AI engine: {engine?.Version ?? "none"}");

        // Without the local SQL option there is no server role to offer.
        var rec = InstallRecommendation.Decide(
            HasLocalSqlOption, instances, engine != null, "CYTAVEX");
        if (!HasLocalSqlOption)
            IsServerRole = false;

        if (rec.UseExistingSql && instances.Count > 0)
        {
            InstallLocalSql = false;
            if (rec.PreselectedServer != null)
                SelectedServer = rec.PreselectedServer;
        }
        else
        {
            InstallLocalSql = rec.InstallLocalSql;
        }

        InstallOllama = rec.ConfigureAiEngine;

        var sqlLine = instances.Count == 0
            ? Loc.T("DetectedNoLocalSql")
            : Loc.F("DetectedLocalSql", string.Join(" · ", instances.Select(Describe)));
        var engineLine = engine == null ? Loc.T("DetectedNoLocalAi") : Loc.F("DetectedLocalAi", engine.Version);
        DetectionSummary = sqlLine + "\n" + engineLine;
        Raise(nameof(HasDetectionSummary));
    }

    /// <summary>One line for the summary: which one, what it holds, whether it
    /// is running. The number is the part that decides a pick.</summary>
    private static string Describe(DetectedSqlInstance instance)
    {
        var parts = new List<string> { instance.DataSource };
        if (!string.IsNullOrEmpty(instance.VersionLabel)) parts.Add(instance.VersionLabel);
        if (instance.State != ServiceState.Unknown)
            parts.Add(Loc.T(instance.IsRunning ? "ServiceRunning" : "ServiceStopped"));
        return string.Join(", ", parts);
    }

    // An answering engine first, then the registry, then a complete install
    // on disk.
    private async Task<DetectedAiEngine> DetectLocalAiEngineAsync()
    {
        var running = await ServerDetection.DetectAiEngineAsync(Probe, "localhost", CancellationToken.None);
        if (running != null)
            return running;

        var version = DatabaseHelper.ReadOllamaInstalledVersion();
        if (version != null)
            return new DetectedAiEngine(ServerDetection.AiEngineUrl("localhost"), version);

        var dir = FindLocalOllamaDirectory();
        if (dir == null)
            return null;

        _ba.Log("Ollama found on disk at " + dir + " (no registry key, engine not answering)");
        return new DetectedAiEngine(ServerDetection.AiEngineUrl("localhost"), "?");
    }

    /// <summary>The candidate directories Ollama installs to, and only a
    /// complete install counts — never a bare ollama.exe.</summary>
    private static string FindLocalOllamaDirectory() =>
        OllamaInstall.FirstCompleteInstall(
            OllamaInstall.CandidateDirectories(
                null,
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                System.Environment.GetEnvironmentVariable("ProgramW6432"),
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86)),
            System.IO.File.Exists);

    private async Task ProbeServerAiEngineAsync(string dataSource)
    {
        var host = ServerDetection.HostOf(dataSource);
        ServerAiEngine = await ServerDetection.DetectAiEngineAsync(Probe, host, CancellationToken.None);
        _ba.Log($"AI engine on {host}: {ServerAiEngine?.Version ?? "none"}");
    }

    private async Task FetchOllamaReleaseAsync()
    {
        try
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) })
            {
                client.DefaultRequestHeaders.Add("User-Agent", "CytaVexSetup");
                var body = await client.GetStringAsync("https://api.github.com/repos/ollama/ollama/releases/latest");
                _ollamaRelease = OllamaDownload.Parse(body);
            }
            _ba.Log(_ollamaRelease == null
                ? "Ollama release lookup: no OllamaSetup.exe in the latest release"
                : $"Ollama latest release: {_ollamaRelease.Version}, {_ollamaRelease.SizeBytes} bytes");
        }
        catch (Exception ex)
        {
            _ba.Log("Ollama release lookup failed: " + ex.Message);
        }
        finally
        {
            _ollamaReleaseChecked = true;
            Raise(nameof(AiEngineStatus));
        }
    }

    /// <summary>Asked of the bundle itself: Burn publishes whether it is
    /// installed as a variable.</summary>
    private bool IsAlreadyInstalled()
    {
        try
        {
            return _ba.EngineApi.GetVariableNumeric("WixBundleInstalled") != 0;
        }
        catch
        {
            return false;
        }
    }

    private string EngineString(string variable)
    {
        try
        {
            return _ba.EngineApi.GetVariableString(variable);
        }
        catch
        {
            return string.Empty;
        }
    }

    private bool ShouldAcquireAiEngine()
    {
        string flag;
        try { flag = _ba.EngineApi.GetVariableString(VarInstallOllama); }
        catch { return false; }
        if (flag != "1")
            return false;
        // An engine already on this machine needs nothing from us.
        if (LocalAiEngine != null)
        {
            _ba.Log("AI engine already on this machine — nothing to download");
            return false;
        }

        var existing = FindLocalOllamaDirectory();
        if (existing != null)
        {
            _ba.Log("AI engine already installed at " + existing + " — nothing to download");
            return false;
        }
        return true;
    }

    private async Task StartInstallAsync()
    {
        _applying = true;
        Page = SetupPage.Progress;
        BuildSteps();

        // Elevate first, so the ask happens before anything is downloaded or
        // any package has run.
        if (!await ElevateIfNeededAsync(Wix.LaunchAction.Install))
            return;

        // The engine is downloaded and installed by this application, not by
        // the chain.
        if (ShouldAcquireAiEngine())
        {
            var acquired = await DownloadAndInstallAiEngineAsync();
            if (CancelRequested)
            {
                _ba.ShutdownUi(1602);
                return;
            }
            if (!acquired)
            {
                // The rest still installs; the done page names the AI part.
                _aiEngineFailed = true;
                _aiEngineDownloadFailed = true;
                FailStep(StepAiDownload);
                FailStep(StepAiInstall);
            }
            else
            {
                CompleteStep(StepAiDownload);
                CompleteStep(StepAiInstall);
            }
        }

        StartPlan(Wix.LaunchAction.Install);
    }

    /// <summary>Uninstall elevates before the plan as well — RemoveServerComponents
    /// deletes the SQL server, which cannot be done from an unelevated process.
    /// If the user refuses, nothing changed yet.</summary>
    private async Task StartUninstallAsync()
    {
        _applying = true;
        Page = SetupPage.Progress;

        if (!await ElevateIfNeededAsync(Wix.LaunchAction.Uninstall))
            return;

        StartPlan(Wix.LaunchAction.Uninstall);
    }

    /// <summary>Asks once, and says nothing when the plan will not touch a
    /// machine-wide service anyway — a per-user launch must not stop to ask
    /// for rights it will never use. Returns false when the user said no.</summary>
    private async Task<bool> ElevateIfNeededAsync(Wix.LaunchAction action)
    {
        if (!NeedsElevation(action))
            return true;

        ProgressPackage = Loc.T("AskingForRights");
        var result = await _ba.ElevateAsync();
        if (result >= 0)
            return true;

        // Nothing has been planned or applied yet, so the page is exactly
        // where it was.
        _ba.Log($"elevation refused (0x{result:X8}) — back to the page, nothing started");
        _applying = false;
        ValidationError = Loc.T("RightsRefused");
        Page = action == Wix.LaunchAction.Uninstall ? SetupPage.Uninstall : _pageBeforeInstall;
        return false;
    }

    private bool NeedsElevation(Wix.LaunchAction action)
    {
        // Without a full UI there is nobody to ask.
        if (_ba.Command.Display != Wix.Display.Full && _ba.Command.Display != Wix.Display.Unknown)
            return false;

        if (action == Wix.LaunchAction.Uninstall)
            return RemoveServerComponents && HasServerComponents;

        // On install only configuring the local server needs the rights.
        try { return _ba.EngineApi.GetVariableString(VarConfigureLocalServer) == "1"; }
        catch { return false; }
    }

    /// <summary>The chain carries no Ollama package: the tool downloads
    /// OllamaSetup.exe itself, checks what it got, and runs it silently.</summary>
    private async Task<bool> DownloadAndInstallAiEngineAsync()
    {
        // Normally already looked up when the bundle opened.
        if (!_ollamaReleaseChecked)
            await FetchOllamaReleaseAsync();

        var url = _ollamaRelease?.Url ?? "https://github.com/ollama/ollama/releases/latest/download/OllamaSetup.exe";
        var expected = _ollamaRelease?.SizeBytes ?? 0;
        var releaseVersion = _ollamaRelease?.Version ?? string.Empty;
        // A folder of its own under a name that cannot be guessed, so the
        // setup that runs is the one this download wrote.
        var workFolder = Path.Combine(Path.GetTempPath(), "CytaVex-" + Path.GetRandomFileName());
        var target = Path.Combine(workFolder, "OllamaSetup.exe");

        try
        {
            Directory.CreateDirectory(workFolder);
            if (!await DownloadOllamaSetupAsync(url, target, expected, releaseVersion))
            {
                return false;
            }

            if (CancelRequested)
                return false;

            var folder = ResolveOllamaFolder();
            var arguments = OllamaDownload.InstallArguments(folder);
            CompleteStep(StepAiDownload);
            StartStep(StepAiInstall);
            ProgressPackage = Loc.T("OllamaInstalling");
            ProgressValue = 100;
            _ba.Log("running " + target + " " + arguments);

            return await Task.Run(() =>
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = target,
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var process = System.Diagnostics.Process.Start(startInfo))
                {
                    if (process == null || !process.WaitForExit(600000))
                    {
                        _ba.Log("Ollama setup did not finish in time");
                        return false;
                    }
                    if (process.ExitCode != 0)
                    {
                        _ba.Log($"Ollama setup exited {process.ExitCode}");
                        return false;
                    }
                }

                _ba.Log("AI engine installed");
                return true;
            });
        }
        catch (Exception ex)
        {
            _ba.Log("AI engine installation failed: " + ex.Message);
            return false;
        }
        finally
        {
            try { if (Directory.Exists(workFolder)) Directory.Delete(workFolder, true); } catch { }
        }
    }

    private async Task<bool> DownloadOllamaSetupAsync(string url, string target, long expectedBytes, string version)
    {
        // .NET Framework's default is TLS 1.0 — GitHub does not answer that.
        if ((ServicePointManager.SecurityProtocol & SecurityProtocolType.Tls12) == 0)
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

        var partial = target + ".part";
        var size = expectedBytes > 0 ? ServerExtras.GigabytesLabel(expectedBytes) : Loc.T("OllamaSizeUnknown");
        ProgressPackage = version.Length == 0
            ? Loc.F("OllamaDownloadingUnknownVersion", size)
            : Loc.F("OllamaDownloading", version, size);
        StartStep(StepAiDownload);
        ProgressValue = 0;
        _ba.Log("downloading " + url + " -> " + target);

        try
        {
            using (var client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan })
            {
                client.DefaultRequestHeaders.Add("User-Agent", "CytaVexSetup");
                using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    var total = response.Content.Headers.ContentLength ?? expectedBytes;

                    using (var source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var destination = new FileStream(partial, FileMode.Create,
                                                            FileAccess.Write, FileShare.None, 81920, useAsync: true))
                    {
                        var buffer = new byte[81920];
                        long received = 0;
                        int shown = -1;
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                        {
                            if (CancelRequested)
                            {
                                _ba.Log("download cancelled by the user");
                                return false;
                            }
                            await destination.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                            received += read;
                            if (total > 0)
                            {
                                var percent = (int)(received * 100 / total);
                                if (percent != shown)
                                {
                                    shown = percent;
                                    _ba.OnUi(() => ProgressValue = percent);
                                }
                            }
                        }

                        if (!OllamaDownload.LooksLikeTheEngine(received))
                        {
                            _ba.Log($"downloaded only {received} bytes — not the engine");
                            return false;
                        }
                    }
                }
            }

            if (File.Exists(target))
                File.Delete(target);
            File.Move(partial, target);
            return true;
        }
        catch (Exception ex)
        {
            // A timed-out or refused connection comes out of GetAsync as one of
            // these.
            _ba.Log("Ollama download failed: " + ex.Message);
            return false;
        }
        finally
        {
            try { if (File.Exists(partial)) File.Delete(partial); } catch { }
        }
    }

    /// <summary>The variable is formatted by Burn, turning properties such as
    /// [LocalAppDataFolder] into the real path.</summary>
    private string ResolveOllamaFolder()
    {
        try
        {
            var raw = _ba.EngineApi.GetVariableString(VarOllamaFolder);
            return _ba.EngineApi.FormatString(raw);
        }
        catch
        {
            // Fall back to the folder chosen on the page.
            return (OllamaFolder ?? string.Empty).Trim();
        }
    }

    private bool CanGoNext()
    {
        if (_applying)
            return false;
        if (Page == SetupPage.Eula)
            return EulaAccepted;
        return true;
    }

    private void GoNext()
    {
        ValidationError = string.Empty;

        switch (Page)
        {
            case SetupPage.Eula:
                if (IsUpdate)
                {
                    // An update changes nothing — straight to the plan.
                    StartInstallAsync();
                }
                else
                {
                    Page = SetupPage.Options;
                }
                break;
            case SetupPage.Options:
                PushFolderVariable();
                if (IsServerRole && InstallLocalSql && HasLocalSqlOption)
                    Page = SetupPage.LocalSql;
                else if (!IsServerRole && UseRemoteSql)
                    Page = SetupPage.RemoteSql;
                else
                {
                    Page = SetupPage.PickSql;
                    // Search once; the list is kept for later visits.
                    if (Servers.Count == 0)
                        RefreshServersAsync();
                }
                break;
            case SetupPage.LocalSql:
                if (!ValidateLocalSql())
                    return;
                // Folder and connection string are settled — what is left
                // is how the machine gets prepared.
                Page = SetupPage.Components;
                break;
            case SetupPage.PickSql:
                if (!ValidatePickSql())
                    return;
                if (IsServerRole)
                {
                    // The server role still chooses its components.
                    Page = SetupPage.Components;
                    break;
                }
                // A workstation has no local SQL to set up and no engine to
                // get — connecting is the whole of its install.
                _pageBeforeInstall = SetupPage.PickSql;
                PushSetupVariables();
                StartInstallAsync();
                break;
            case SetupPage.RemoteSql:
                if (!ValidateRemoteSql())
                    return;
                _pageBeforeInstall = SetupPage.RemoteSql;
                PushSetupVariables();
                StartInstallAsync();
                break;
            case SetupPage.Components:
                if (!ValidateComponents())
                    return;
                _pageBeforeInstall = SetupPage.Components;
                PushSetupVariables();
                StartInstallAsync();
                break;
            case SetupPage.Uninstall:
                _ba.EngineApi.SetVariableString(VarRemoveServerComponents, RemoveServerComponents && HasServerComponents ? "1" : "0", false);
                _ba.EngineApi.SetVariableString(VarRemoveLocalData, RemoveLocalData ? "1" : "0", false);
                _ba.Log($"Uninstall — removeServerComponents={RemoveServerComponents}, "
                    + $"hasServerComponents={HasServerComponents}, "
                    + $"removeLocalData={RemoveLocalData}");
                StartUninstallAsync();
                break;
        }
    }

    private void GoBack()
    {
        ValidationError = string.Empty;
        switch (Page)
        {
            case SetupPage.Options:
                Page = SetupPage.Eula;
                break;
            case SetupPage.LocalSql:
            case SetupPage.PickSql:
            case SetupPage.RemoteSql:
                Page = SetupPage.Options;
                break;
            case SetupPage.Components:
                Page = InstallLocalSql ? SetupPage.LocalSql : SetupPage.PickSql;
                break;
        }
    }

    private bool ValidateComponents()
    {
        // Nothing is downloaded when the engine is already here, so
        // there is no folder to check.
        if (!InstallOllama || AiEngineAlreadyInstalled)
            return true;

        var folder = (OllamaFolder ?? string.Empty).Trim();
        if (folder.Length == 0)
        {
            ValidationError = Loc.T("OllamaFolderRequired");
            return false;
        }

        // Creating and removing a scratch file is what makes sure the
        // account is actually allowed to write there — a rights problem
        // has to surface before the install starts, not as a failure of
        // the whole installation.
        try
        {
            var probe = Path.Combine(folder, ".cytavex-write-test");
            Directory.CreateDirectory(folder);
            File.WriteAllText(probe, string.Empty);
            File.Delete(probe);
            return true;
        }
        catch (Exception ex)
        {
            _ba.Log("Ollama folder rejected: " + ex.Message);
            ValidationError = Loc.T("OllamaFolderInvalid");
            return false;
        }
    }

    private bool ValidateLocalSql()
    {
        if (string.IsNullOrWhiteSpace(InstanceName))
        {
            ValidationError = Loc.T("InstanceRequired");
            return false;
        }
        // The login is checked here, not while typing, so a half-written
        // name is not flagged while it still is half-written.
        var loginProblem = SqlAccount.Validate(SqlAdminLogin);
        if (loginProblem != null)
        {
            ValidationError = Loc.T(loginProblem);
            return false;
        }
        if ((SaPassword ?? string.Empty).Length < 8)
        {
            ValidationError = Loc.T("PasswordTooShort");
            return false;
        }
        if (SaPassword != SaPasswordConfirm)
        {
            ValidationError = Loc.T("PasswordMismatch");
            return false;
        }
        return true;
    }

    private bool ValidateRemoteSql()
    {
        if (string.IsNullOrWhiteSpace(RemoteHost))
        {
            ValidationError = Loc.T("ServerRequired");
            return false;
        }
        if (!int.TryParse((RemotePort ?? string.Empty).Trim(), out int port) || port < 1 || port > 65535)
        {
            ValidationError = Loc.T("PortInvalid");
            return false;
        }
        if (string.IsNullOrWhiteSpace(RemoteDatabase))
        {
            ValidationError = Loc.T("DatabaseRequired");
            return false;
        }
        if (!_remoteTestedOk)
        {
            ValidationError = Loc.T("TestRequired");
            return false;
        }
        return true;
    }

    private bool ValidatePickSql()
    {
        if (string.IsNullOrWhiteSpace(SelectedServer))
        {
            ValidationError = Loc.T("ServerRequired");
            return false;
        }
        if (!_testedOk)
        {
            ValidationError = Loc.T("TestRequired");
            return false;
        }
        // The server role only configures an instance on this machine.
        if (IsServerRole && !SelectedServerIsKnownLocalInstance)
        {
            ValidationError = Loc.T("ServerNeedsLocalInstance");
            return false;
        }
        return true;
    }

    private void PushFolderVariable()
    {
        if (string.IsNullOrWhiteSpace(InstallFolder))
            return;
        _ba.EngineApi.SetVariableString(VarInstallFolder, InstallFolder, false);
    }

    private void PushSetupVariables()
    {
        var server = IsServerRole;
        var wantsLocalInstance = server && InstallLocalSql && HasLocalSqlOption;
        _ba.EngineApi.SetVariableString(VarInstallSql, wantsLocalInstance ? "1" : "0", false);
        _ba.EngineApi.SetVariableString(VarConfigureLocalServer, server ? "1" : "0", false);
        _ba.EngineApi.SetVariableString(VarInstallOllama, server && InstallOllama ? "1" : "0", false);
        _ba.EngineApi.SetVariableString(VarInstallAnyDesk, server && InstallAnyDesk ? "1" : "0", false);

        if (server && InstallOllama && !AiEngineAlreadyInstalled && !string.IsNullOrWhiteSpace(OllamaFolder))
            _ba.EngineApi.SetVariableString(VarOllamaFolder, OllamaFolder.Trim(), false);
        if (!server)
            return;

        // A new instance is restarted by the chain; an existing one is only
        // needed as the name for the service.
        string suffix;
        if (wantsLocalInstance)
        {
            var name = InstanceName.Trim();
            _ba.EngineApi.SetVariableString(VarInstanceName, name, false);
            _ba.EngineApi.SetVariableString(VarServiceName, ServerDetection.ServiceName(name), false);
            // The operator's choice, validated on the password page. Stays
            // configurable because corporate editions refuse "sa"; the tool
            // hands the chain both the account and its password.
            _ba.EngineApi.SetVariableString(VarSaLogin, SqlAdminLogin.Trim(), false);
            _ba.EngineApi.SetVariableString(VarSaPassword, SaPassword, false);
            _ba.EngineApi.SetVariableString(VarRestartInstance, "1", false);
            return;
        }

        suffix = ServerDetection.InstanceOf(SelectedServer);
        _ba.EngineApi.SetVariableString(VarInstanceName, suffix, false);
        _ba.EngineApi.SetVariableString(VarServiceName, ServerDetection.ServiceName(suffix), false);
        _ba.EngineApi.SetVariableString(VarRestartInstance, "0", false);
    }

    private void StartPlan(Wix.LaunchAction action)
    {
        _applying = true;
        Page = SetupPage.Progress;
        // A plan that fails should leave the chosen options in the log.
        _ba.Log(
            $"StartPlan({action}) — serverRole={IsServerRole}, installLocalSql={InstallLocalSql}, "
            + $"hasLocalSqlOption={HasLocalSqlOption}, selectedServer='{SelectedServer}', "
            + $"installOllama={InstallOllama}, installAnyDesk={InstallAnyDesk}, update={IsUpdate}");
        try
        {
            // Plan computes what will run, without starting anything.
            _ba.EngineApi.Plan(action);
        }
        catch (Exception ex)
        {
            _ba.Log("Plan threw: " + ex);
            Fail("Plan: " + ex.Message);
        }
    }

    public void PlanComplete(int status)
    {
        _ba.Log($"PlanComplete status=0x{status:X8}");
        if (status < 0)
        {
            Fail($"Plan failed (0x{status:X8}). {_lastEngineError}");
            return;
        }

        try
        {
            _ba.Log("Apply starting");
            _ba.EngineApi.Apply(_ba.WindowHandle);
        }
        catch (Exception ex)
        {
            _ba.Log("Apply threw: " + ex);
            Fail("Apply: " + ex.Message);
        }
    }

    public void ApplyBegan()
    {
        ProgressPackage = Loc.T("Preparing");
    }

    public bool HasSteps => Steps.Count > 0;

    private void BuildSteps()
    {
        // One step per package the chain will run, by package id.
        Steps.Clear();
        if (ShouldAcquireAiEngine())
        {
            Steps.Add(new InstallStep(StepAiDownload, Loc.T("StepAiDownload")));
            Steps.Add(new InstallStep(StepAiInstall, Loc.T("StepAiInstall")));
        }
        Steps.Add(new InstallStep("CytaVexDesktop", Loc.T("PkgApp")));
        if (Engine(VarInstallSql))
            Steps.Add(new InstallStep("SqlServerExpress2022", Loc.T("PkgSqlSetup")));
        if (Engine(VarConfigureLocalServer))
        {
            Steps.Add(new InstallStep("SQLServerConfigurationMSI", Loc.T("PkgSqlConfig")));
            if (Engine(VarInstallAnyDesk))
                Steps.Add(new InstallStep("SQLServerConfigurationMSI", Loc.T("PkgAnyDesk")));
        }
        if (Engine(VarInstallOllama))
            Steps.Add(new InstallStep("OllamaConfigurationMSI", Loc.T("PkgOllamaConfig")));

        Raise(nameof(HasSteps));
    }

    private bool Engine(string variable)
    {
        try
        {
            return _ba.EngineApi.GetVariableString(variable) == "1";
        }
        catch
        {
            return false;
        }
    }

    private IEnumerable<InstallStep> StepsOf(string id) =>
        Steps.Where(s => s.Id == id);

    private void StartStep(string id)
    {
        foreach (var step in StepsOf(id))
            step.State = StepState.Running;
    }

    private void CompleteStep(string id)
    {
        foreach (var step in StepsOf(id))
            if (step.State != StepState.Failed)
                step.State = StepState.Done;
    }

    private void FailStep(string id)
    {
        foreach (var step in StepsOf(id))
            step.State = StepState.Failed;
    }

    private void SettleSteps()
    {
        // The bundle only finishes once every package has run, so nothing
        // still waiting can stay that way.
        foreach (var step in Steps)
            if (step.State != StepState.Failed)
                step.State = StepState.Done;
    }

    public void PackageBegan(string packageId)
    {
        ProgressPackage = PackageLabel(packageId);
        StartStep(packageId);
    }

    private static string PackageLabel(string packageId)
    {
        switch (packageId)
        {
            case "CytaVexDesktop":
                return Loc.T("PkgApp");
            case "SqlServerExpress2022":
                return Loc.T("PkgSqlSetup");
            case "SQLServerConfigurationMSI":
                return Loc.T("PkgSqlConfig");
            case "OllamaConfigurationMSI":
                return Loc.T("PkgOllamaConfig");
            default:
                return packageId;
        }
    }

    public void PackageCompleted(string packageId, int status)
    {
        if (status >= 0)
        {
            CompleteStep(packageId);
            return;
        }

        FailStep(packageId);
        _ba.Log($"package '{packageId}' failed with 0x{status:X8}");
        _failedPackageId = packageId;
        if (packageId == "OllamaConfigurationMSI")
            _aiEngineFailed = true;
    }

    public void Progress(int overallPercentage)
    {
        ProgressValue = overallPercentage;
    }

    public void EngineError(string message)
    {
        _lastEngineError = message ?? string.Empty;
    }

    public void ApplyComplete(int status)
    {
        _ba.Log($"ApplyComplete status=0x{status:X8} cancelRequested={CancelRequested}");
        _applying = false;

        var hostWasHeadless = _ba.Command.Display != Wix.Display.Full && _ba.Command.Display != Wix.Display.Unknown;
        var finishedCleanly = status >= 0 && !CancelRequested;

        // Before anything else — creating the login takes a moment on a
        // freshly started instance, and the data erasure below is independent.
        if (finishedCleanly && !IsUninstall && !IsUpdate)
            EnsureSqlAdminLogin();

        // The server is kept awake and its named instance reachable by name, once the packages
        // (SQL Express with its SQL Browser among them) are in place.
        if (finishedCleanly && !IsUninstall && !IsUpdate)
            ServerSetup.Run(Engine(VarConfigureLocalServer), EngineString(VarInstanceName), RunCommand);

        if (finishedCleanly && IsUninstall)
            EraseLocalData();

        if (hostWasHeadless)
        {
            // Without a full UI there is no done page to park on.
            _ba.ShutdownUi(status >= 0 ? 0 : status);
            return;
        }

        _ba.BringToFront();

        if (status < 0 || CancelRequested)
        {
            if (CancelRequested)
                _ba.ShutdownUi(1602);
            else
                Fail($"0x{status:X8} {_lastEngineError}");
            return;
        }

        if (!IsUninstall && !IsUpdate)
        {
            // Best-effort, and reported — nothing about it is part of
            // install success, so a machine without write rights to
            // AppData is not turned into a failed setup over it.
            try
            {
                WriteConnectionString();
            }
            catch (Exception ex)
            {
                _ba.Log("Connection string write failed: " + ex.Message);
            }

            // The engine address the app uses on its first launch.
            try
            {
                WriteAiEngineSeed();
            }
            catch (Exception ex)
            {
                _ba.Log("AI engine seed write failed: " + ex.Message);
            }

            // The done page names it so the user is not left believing the
            // login exists.
            if (_sqlLoginWarning != null)
            {
                DoneNote = DoneNote.Length > 0 ? DoneNote + Environment.NewLine + _sqlLoginWarning : _sqlLoginWarning;
                Raise(nameof(HasDoneNote));
            }
        }

        SettleSteps();
        _ba.SetExitCode(0);
        Page = SetupPage.Done;
    }

    /// <summary>Writes the AI engine address the app will use and says on the
    /// done page where the engine is — or that it is missing.</summary>
    private void WriteAiEngineSeed()
    {
        var folder = ResolveInstallFolder();
        if (IsServerRole)
        {
            // A failed engine install with nothing found here leaves nothing
            // to point at.
            if (_aiEngineFailed && LocalAiEngine == null)
            {
                DoneNote = Loc.T(_aiEngineDownloadFailed ? "AiEngineDownloadFailed" : "AiEngineFailed");
                Raise(nameof(HasDoneNote));
                return;
            }
            // No engine chosen and none found — nothing to write.
            if (!InstallOllama && LocalAiEngine == null)
                return;

            AiSettingsSeed.Write(folder, ServerDetection.AiEngineUrl("localhost"));
            DoneNote = _aiEngineFailed
                ? Loc.T(_aiEngineDownloadFailed ? "AiEngineDownloadFailed" : "AiEngineFailed")
                : Loc.T("AiInstalledHere");
            Raise(nameof(HasDoneNote));
            return;
        }

        // The workstation never sets up an engine — it uses the one on the
        // machine that holds the SQL server.
        var host = ServerDetection.HostOf(!IsServerRole && UseRemoteSql ? RemoteHost : SelectedServer);
        if (ServerAiEngine != null)
        {
            AiSettingsSeed.Write(folder, ServerAiEngine.BaseUrl);
            DoneNote = Loc.F("AiOnServerFound", host, ServerAiEngine.Version);
        }
        else
        {
            DoneNote = Loc.F("AiOnServerMissing", host);
        }
        Raise(nameof(HasDoneNote));
    }

    private void Fail(string message)
    {
        FailureMessage = _failedPackageId == null
            ? message
            : Loc.F("FailedPackageDetail", PackageLabel(_failedPackageId), message);
        _ba.SetExitCode(1);
        Page = SetupPage.Failed;
    }

    private void GoToUninstall()
    {
        IsUninstall = true;
        Raise(nameof(IsUninstall));
        Raise(nameof(ShowDoneLaunch));
        Raise(nameof(DoneText));
        Page = SetupPage.Uninstall;
        Raise(nameof(HeaderTitle));
        Raise(nameof(NextLabel));
    }

    private void CancelSetup()
    {
        // While the plan runs, cancel is only requested.
        if (_applying)
        {
            CancelRequested = true;
            return;
        }
        _ba.ShutdownUi(1602);
    }

    /// <summary>The login this machine's setup created — read back from the
    /// variable Burn published, so the stored string is built from what the
    /// chain was actually told rather than from whatever the field holds now.</summary>
    private string AdminLogin
    {
        get
        {
            try
            {
                var login = (_ba.EngineApi.GetVariableString(VarSaLogin) ?? string.Empty).Trim();
                return login.Length > 0 ? login : "sa";
            }
            catch
            {
                return "sa";
            }
        }
    }

    /// <summary>The password from the page, or else the one the chain was
    /// handed.</summary>
    private string AdminPassword
    {
        get
        {
            if (!string.IsNullOrEmpty(SaPassword))
                return SaPassword;
            try
            {
                return _ba.EngineApi.GetVariableString(VarSaPassword) ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    /// <summary>The configured login has to exist on the new instance.
    /// Creating it here — with the password the chain was handed — makes
    /// the app and the server agree. Best-effort: a machine that refuses is
    /// reported on the done page, it is not turned into a failed setup.</summary>
    private void EnsureSqlAdminLogin()
    {
        if (!Engine(VarInstallSql))
            return; // a remote server is managed separately

        var login = AdminLogin;
        if (SqlAccount.IsBuiltIn(login))
            return; // never ours to create

        var instance = (_ba.EngineApi.GetVariableString(VarInstanceName) ?? string.Empty).Trim();
        if (instance.Length == 0)
            instance = (InstanceName ?? string.Empty).Trim();
        if (instance.Length == 0)
            return;

        var failure = DatabaseHelper.EnsureLogin(
            ".\\" + instance, login, AdminPassword, _ba.Log);
        if (failure == null)
        {
            _ba.Log("SQL login ready on .\\" + instance + ": " + login);
            return;
        }

        _sqlLoginWarning = Loc.F("SqlLoginFailed", login, failure.Message);
        _ba.Log("SQL login creation failed: " + failure);
    }

    /// <summary>Runs one server command without a window, as the engine's setup is run.
    /// Best-effort: a command that fails is logged, it is not turned into a failed setup.</summary>
    private void RunCommand(string fileName, string arguments)
    {
        _ba.Log("running " + fileName + " " + arguments);
        try
        {
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var process = System.Diagnostics.Process.Start(startInfo))
            {
                if (process == null || !process.WaitForExit(60000))
                    _ba.Log(fileName + " did not finish in time");
                else if (process.ExitCode != 0)
                    _ba.Log($"{fileName} exited {process.ExitCode}");
            }
        }
        catch (Exception ex)
        {
            _ba.Log(fileName + " failed: " + ex.Message);
        }
    }

    /// <summary>Erase the application's own data folders on uninstall. On by
    /// default; turning the checkbox off keeps that data, which is useful
    /// when reinstalling. A folder that cannot be removed is logged and
    /// left.</summary>
    private void EraseLocalData()
    {
        if (!Engine(VarRemoveLocalData))
            return;

        // An uninstall driven by a related Burn bundle (an upgrade, or a
        // parent chain uninstalling us) is not something only the user
        // asked for — it should not get to delete their data unprompted.
        if (_ba.Command.Relation != Wix.RelationType.None)
        {
            _ba.Log("local data kept: this uninstall is a bundle relation (" + _ba.Command.Relation + ")");
            return;
        }

        var roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        foreach (var target in LocalDataCleanup.Folders(roaming, local, SafeInstallFolder()))
        {
            try
            {
                if (!Directory.Exists(target))
                    continue;
                Directory.Delete(target, true);
                _ba.Log("local data erased: " + target);
            }
            catch (Exception ex)
            {
                _ba.Log("local data kept at " + target + ": " + ex.Message);
            }
        }
    }

    private string SafeInstallFolder()
    {
        try { return ResolveInstallFolder(); }
        catch (Exception ex)
        {
            // Left alone rather than guessed — a removal must not be based
            // on a guessed path.
            _ba.Log("install folder unresolved, left alone: " + ex.Message);
            return null;
        }
    }

    private void WriteConnectionString()
    {
        var folder = ResolveInstallFolder();

        string connectionString;
        if (IsServerRole && InstallLocalSql && HasLocalSqlOption)
        {
            // The login the chain set up, or "sa" when it could not be
            // created.
            var dataSource = ".\\" + InstanceName.Trim();
            var dbLogin = _sqlLoginWarning == null ? AdminLogin : "sa";
            connectionString = DatabaseHelper.BuildConnectionString(dataSource, false, dbLogin, AdminPassword);
        }
        else if (!IsServerRole && UseRemoteSql)
        {
            connectionString = _remoteTestedConnectionString ?? BuildRemoteCandidate();
        }
        else
        {
            connectionString = _testedConnectionString
                ?? DatabaseHelper.BuildConnectionString(SelectedServer, WindowsAuth, SqlLogin, SqlPassword);
        }

        DatabaseHelper.WriteConnectionString(folder, connectionString);
        _ba.Log("Connection string written to " + folder);
    }

    private string ResolveInstallFolder()
    {
        var raw = _ba.EngineApi.GetVariableString(VarInstallFolder);
        // Burn formats the value, resolving properties such as
        // [LocalAppDataFolder]; a plain path comes back unchanged.
        try
        {
            return _ba.EngineApi.FormatString(raw);
        }
        catch
        {
            // Substitute the one property the default folder uses.
            return raw.Replace("[LocalAppDataFolder]",
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar);
        }
    }

    private void BrowseFolder()
    {
        using (var dialog = new Forms.FolderBrowserDialog())
        {
            if (dialog.ShowDialog() == Forms.DialogResult.OK)
                InstallFolder = dialog.SelectedPath;
        }
    }

    private void BrowseOllamaFolder()
    {
        using (var dialog = new Forms.FolderBrowserDialog())
        {
            if (dialog.ShowDialog() == Forms.DialogResult.OK)
                OllamaFolder = dialog.SelectedPath;
        }
    }

    /// <summary>Installed instances with what they hold in them, then the
    /// names the network announced. Automatic because the operator cannot
    /// know an instance name they never chose, and the test button proves
    /// the pick either way.</summary>
    private async Task RefreshServersAsync()
    {
        IsSearching = true;
        try
        {
            Servers.Clear();
            ServerEntries.Clear();

            // The scan from detection is reused when it found something.
            var local = LocalInstances.Count > 0
                ? LocalInstances
                : ServerDetection.Catalog(Environment.MachineName,
                    DatabaseHelper.ReadInstanceIds(),
                    DatabaseHelper.ReadInstanceVersion,
                    DatabaseHelper.ReadServiceState);
            foreach (var instance in local)
            {
                Servers.Add(instance.DataSource);
                ServerEntries.Add(new ServerEntry(instance.DataSource, Describe(instance)));
            }

            foreach (var instance in (await DatabaseHelper.GetNetworkInstancesAsync())
                .Where(i => !Servers.Contains(i)))
            {
                Servers.Add(instance);
                ServerEntries.Add(new ServerEntry(instance, instance));
            }

            if (!string.IsNullOrEmpty(SelectedServer))
                SelectedEntry = ServerEntries.FirstOrDefault(e => e.DataSource == SelectedServer);
        }
        finally
        {
            IsSearching = false;
        }
    }

    private async Task TestConnectionAsync()
    {
        if (string.IsNullOrWhiteSpace(SelectedServer))
        {
            TestStatus = Loc.T("ServerRequired");
            return;
        }

        IsTesting = true;
        TestStatus = Loc.T("Testing");
        var candidate = DatabaseHelper.BuildConnectionString(SelectedServer.Trim(), WindowsAuth, SqlLogin, SqlPassword);
        try
        {
            await DatabaseHelper.TestConnectionAsync(candidate);
            _testedOk = true;
            _testedConnectionString = candidate;
            TestStatus = Loc.T("ConnectionOk");
            // The engine is looked for on the machine that holds the server.
            await ProbeServerAiEngineAsync(SelectedServer);
        }
        catch (Exception ex)
        {
            _testedOk = false;
            TestStatus = Loc.F("ConnectionFailed", ex.Message);
        }
        finally
        {
            IsTesting = false;
        }
    }

    private string BuildRemoteCandidate()
    {
        int.TryParse((RemotePort ?? "1433").Trim(), out int port);
        return DatabaseHelper.BuildRemoteConnectionString(
            RemoteHost.Trim(), port == 0 ? 1433 : port,
            RemoteDatabase.Trim(), RemoteLogin.Trim(), RemotePassword, RemoteTrustCert);
    }

    private async Task TestRemoteConnectionAsync()
    {
        if (string.IsNullOrWhiteSpace(RemoteHost))
        {
            TestStatus = Loc.T("ServerRequired");
            return;
        }

        IsTesting = true;
        TestStatus = Loc.T("Testing");
        var candidate = BuildRemoteCandidate();
        try
        {
            await DatabaseHelper.TestConnectionAsync(candidate);
            _remoteTestedOk = true;
            _remoteTestedConnectionString = candidate;
            TestStatus = Loc.T("ConnectionOk");
            // On an Azure database there is no engine to find behind the host
            // name, and the probe would only spend its timeout learning that.
            if (!IsAzureHost)
                await ProbeServerAiEngineAsync(RemoteHost);
        }
        catch (Exception ex)
        {
            _remoteTestedOk = false;
            TestStatus = Loc.F("ConnectionFailed", DatabaseHelper.ExplainConnectionError(ex, IsAzureHost));
        }
        finally
        {
            IsTesting = false;
        }
    }

    private void LaunchApp()
    {
        try
        {
            var exe = Path.Combine(ResolveInstallFolder(), "CytaVex.exe");
            if (File.Exists(exe))
                System.Diagnostics.Process.Start(exe);
        }
        catch (Exception ex)
        {
            _ba.Log("Launch failed: " + ex.Message);
        }
        _ba.ShutdownUi(0);
    }
}
}
