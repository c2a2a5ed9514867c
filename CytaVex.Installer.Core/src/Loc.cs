/*
 * Holds the setup's two-language string table and picks French or English from the UI culture
 * once, when the class is first used, keeping that choice in one shared flag. Lookups go through
 * T, which reads the chosen column of the table and falls back to the other language and then to
 * the key itself. F passes T's result to string.Format with the culture that matches the flag.
 * UseCulture can flip the flag later; every T, F, Language and Culture call after it follows the
 * new language, while strings already fetched keep the old one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// Every user-facing string the setup shows. French is spoken when the UI culture is French,
    /// English otherwise (<see cref="CultureInfo.CurrentUICulture"/>).
    /// </summary>
    public static class Loc
    {
        /// <summary>
        /// Formatting culture for the French column. It is fixed to fr-FR, so a user whose UI
        /// culture is fr-CA or fr-CH sees French text but gets numbers and dates in fr-FR
        /// conventions rather than those of their own region. For example, F("Gigabytes", 1.5)
        /// yields "1,5 Go". GetCultureInfo returns a cached, read-only instance. Sharing this field
        /// among all callers cannot let one caller change another's number or date format, because
        /// setting a property on its NumberFormat or DateTimeFormat throws
        /// InvalidOperationException.
        /// </summary>
        public static readonly CultureInfo FrenchCulture = CultureInfo.GetCultureInfo("fr-FR");
        /// <summary>
        /// Formatting culture for every UI culture whose two-letter language is not "fr", including
        /// German, Spanish and the invariant culture, because all of them fall to English. With it,
        /// F("Gigabytes", 1.5) yields "1.5 GB", and dates formatted through F use the US month/day
        /// order. Like the French culture, it is a cached, read-only instance shared by every
        /// caller.
        /// </summary>
        public static readonly CultureInfo EnglishCulture = CultureInfo.GetCultureInfo("en-US");

        /// <summary>
        /// The only mutable state in the class: true selects the fr column and FrenchCulture, and
        /// false selects the us column and EnglishCulture. It is set from the CurrentUICulture of
        /// the thread that runs the type initializer, normally the first one to use Loc.
        /// Afterwards, only UseCulture changes it. T, F, Language and Culture read it on each call,
        /// so a switch takes effect on the next lookup, and text already on screen stays in the
        /// language it was fetched in. T cannot run before every static field initializer has
        /// finished, so this field sitting above Texts causes no ordering problem.
        /// </summary>
        private static bool _french = IsFrenchCulture(CultureInfo.CurrentUICulture);

        /// <summary>
        /// True when French should be spoken. Any "fr-…" culture qualifies — fr-FR for metropolitan
        /// French, fr-CA for Canadian French.
        /// </summary>
        public static bool IsFrenchCulture(CultureInfo culture)
        {
            // Only the two-letter ISO language is compared, case-insensitively, so region and
            // script are ignored. fr-FR, fr-CA, fr-CH and the neutral "fr" all give true. en-US,
            // de-DE and the invariant culture, whose two-letter name is "iv", give false. A null
            // culture gives false rather than throwing, so a null passed at startup or to
            // UseCulture(null) lands on English instead of failing.
            return culture != null && string.Equals(culture.TwoLetterISOLanguageName, "fr", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True when the UI is showing French.</summary>
        public static bool French { get { return _french; } }

        /// <summary>Short language tag: "fr" or "en".</summary>
        public static string Language { get { return _french ? "fr" : "en"; } }

        /// <summary>
        /// The culture numbers and dates are formatted with; it follows the active language
        /// chosen by <see cref="UseCulture"/>.
        /// </summary>
        public static CultureInfo Culture { get { return _french ? FrenchCulture : EnglishCulture; } }

        /// <summary>Switches the active language to follow the given culture.</summary>
        public static void UseCulture(CultureInfo culture)
        {
            // Only the language flag changes. The thread's CurrentCulture and CurrentUICulture are
            // left as they are, and the culture argument is not stored; only whether it is French
            // is kept. Passing fr-CA therefore makes Culture return fr-FR, while passing any
            // non-French culture or null selects English. Calling it twice with the same language
            // just writes the same value again. Strings fetched earlier through T or F are not
            // refreshed by this call, so a screen built before the switch keeps its old language
            // until its text is fetched again.
            _french = IsFrenchCulture(culture);
        }

        /// <summary>Every key with its French and English text.</summary>
        public static IReadOnlyDictionary<string, (string fr, string us)> All { get { return Texts; } }

        /// <summary>
        /// The lookup table, filled once during type initialization; the code here never adds,
        /// removes or edits a row after that. Each row pairs a key with its fr text and its us
        /// text, the latter holding English. The collection initializer calls Add for each entry. A
        /// key listed twice would throw ArgumentException while the type is being initialized, and
        /// every later use of Loc would then fail with TypeInitializationException. F hands both
        /// columns of a row the same arguments, so they carry the same placeholder numbers:
        /// "FailedPackageDetail" uses {0} and {1} in both languages and needs two arguments.
        /// </summary>
        private static readonly Dictionary<string, (string fr, string us)> Texts = new Dictionary<string, (string fr, string us)>
        {
            { "Title", (fr: "Installation de CytaVex", us: "CytaVex Setup") },
            { "WelcomeTitle", (fr: "Bienvenue", us: "Welcome") },
            { "EulaIntro", (fr: "Veuillez lire et accepter le contrat de licence pour continuer.", us: "Please read and accept the license agreement to continue.") },
            { "AcceptEula", (fr: "J'accepte les termes du contrat de licence", us: "I accept the terms of the license agreement") },
            { "VersionLabel", (fr: "Version {0}", us: "Version {0}") },
            { "UpdateBanner", (fr: "Une version précédente ({0}) est installée. Elle sera mise à jour.", us: "A previous version ({0}) is installed. It will be updated.") },
            { "Next", (fr: "Suivant", us: "Next") },
            { "Back", (fr: "Précédent", us: "Back") },
            { "Install", (fr: "Installer", us: "Install") },
            { "Update", (fr: "Mettre à jour", us: "Update") },
            { "Uninstall", (fr: "Désinstaller", us: "Uninstall") },
            { "Cancel", (fr: "Annuler", us: "Cancel") },
            { "Close", (fr: "Fermer", us: "Close") },
            { "Yes", (fr: "Oui", us: "Yes") },
            { "No", (fr: "Non", us: "No") },
            { "Launch", (fr: "Lancer CytaVex", us: "Launch CytaVex") },
            { "OptionsTitle", (fr: "Options d'installation", us: "Installation options") },
            { "InstallFolder", (fr: "Dossier d'installation", us: "Installation folder") },
            { "Browse", (fr: "Parcourir…", us: "Browse…") },
            { "RoleTitle", (fr: "Rôle de cet ordinateur", us: "This computer's role") },
            { "RoleServer", (fr: "Ce poste est le serveur", us: "This computer is the server") },
            { "RoleServerNote", (fr: "SQL Server, le moteur IA, le service temps réel, l'assistance à distance et la surveillance s'installent ici.", us: "SQL Server, the AI engine, the realtime service, remote support and monitoring are installed here.") },
            { "RoleWorkstation", (fr: "Ce poste est un poste de travail", us: "This computer is a workstation") },
            { "RoleWorkstationNote", (fr: "CytaVex seul, connecté au serveur du bureau.", us: "CytaVex alone, connected to the office server.") },
            { "UseLocalInstance", (fr: "Utiliser le SQL Server déjà installé ici", us: "Use the SQL Server already installed here") },
            { "UseLocalInstanceNamed", (fr: "Utiliser le SQL Server déjà installé ici ({0})", us: "Use the SQL Server already installed here ({0})") },
            { "ServerNeedsLocalInstance", (fr: "Choisissez une instance de CET ordinateur, ou revenez en arrière et choisissez « poste de travail ».", us: "Choose an instance on THIS computer, or go back and choose 'workstation'.") },
            { "InstallLocalSql", (fr: "Installer SQL Server Express 2022 sur cet ordinateur", us: "Install SQL Server Express 2022 on this computer") },
            { "InstallOllama", (fr: "Installer le moteur IA local (Ollama)", us: "Install the local AI engine (Ollama)") },
            { "InstallAnyDesk", (fr: "Installer AnyDesk (assistance à distance)", us: "Install AnyDesk (remote support)") },
            { "InstallAnyDeskNote", (fr: "Le support intervient par AnyDesk, à votre demande. Ignoré s'il est déjà installé.", us: "Support steps in through AnyDesk, at your request. Skipped if it is already installed.") },
            { "ServerAlwaysOnNote", (fr: "Ce poste ne se mettra plus en veille sur secteur. L'écran, lui, s'éteint toujours.", us: "This computer will no longer sleep on mains power. The screen still switches off.") },
            { "ConfigureOllamaInstalled", (fr: "Configurer le moteur IA déjà installé (Ollama {0}) pour le réseau local", us: "Configure the already installed AI engine (Ollama {0}) for the local network") },
            { "DetectingServers", (fr: "Recherche de SQL Server et du moteur IA sur cet ordinateur…", us: "Looking for SQL Server and the AI engine on this computer…") },
            { "DetectedLocalSql", (fr: "SQL Server détecté sur cet ordinateur : {0}", us: "SQL Server found on this computer: {0}") },
            { "DetectedNoLocalSql", (fr: "Aucun SQL Server sur cet ordinateur.", us: "No SQL Server on this computer.") },
            { "DetectedLocalAi", (fr: "Moteur IA détecté sur cet ordinateur (Ollama {0}).", us: "AI engine found on this computer (Ollama {0}).") },
            { "DetectedNoLocalAi", (fr: "Aucun moteur IA sur cet ordinateur.", us: "No AI engine on this computer.") },
            { "ServiceRunning", (fr: "en service", us: "running") },
            { "ServiceStopped", (fr: "arrêté", us: "stopped") },
            { "AiOnServerFound", (fr: "Moteur IA trouvé sur {0} (Ollama {1}), adresse préremplie. Activez-le dans Paramètres → Intelligence artificielle.", us: "AI engine found on {0} (Ollama {1}), address prefilled. Enable it in Settings → Artificial intelligence.") },
            { "AiOnServerMissing", (fr: "Aucun moteur IA sur {0} : l'assistance IA reste en mode cloud.", us: "No AI engine on {0}: AI assistance stays in cloud mode.") },
            { "AiInstalledHere", (fr: "Moteur IA installé sur ce poste, adresse préremplie dans CytaVex.", us: "AI engine installed on this computer, address prefilled in CytaVex.") },
            { "RemoteSupportNote", (fr: "AnyDesk (assistance à distance) sera installé sur ce serveur s'il n'y est pas déjà : c'est par lui que le support intervient, à votre demande et avec votre accord à l'écran. Vous le retrouverez dans l'icône « CytaVex Serveur » → « Assistance à distance ».", us: "AnyDesk (remote support) will be installed on this server if it is not already there: it is how support steps in, at your request and with your on-screen consent. You will find it in the 'CytaVex Server' icon → 'Remote support'.") },
            { "InstallOllamaNote", (fr: "Réseau local uniquement : rien ne sort vers internet.", us: "Local network only: nothing leaves for the internet.") },
            { "ServerOnNetwork", (fr: "Serveur du réseau local", us: "Server on the local network") },
            { "NoLocalSqlOnArm", (fr: "SQL Server n'existe pas pour Windows ARM : cette machine se connectera à un serveur existant.", us: "SQL Server has no Windows ARM build: this machine will connect to an existing server.") },
            { "LocalSqlTitle", (fr: "Configurer SQL Server Express", us: "Configure SQL Server Express") },
            { "InstanceName", (fr: "Nom de l'instance", us: "Instance name") },
            { "SqlAdminLogin", (fr: "Compte administrateur SQL Server", us: "SQL Server administrator account") },
            { "SqlAdminLoginNote", (fr: "Le compte qu'CytaVex utilisera pour se connecter à cette instance. Laissez « sa » pour le compte intégré de SQL Server ; tout autre nom est créé sur l'instance avec ce mot de passe et les droits d'administration.", us: "The account CytaVex will use to connect to this instance. Leave \"sa\" for SQL Server's built-in account; any other name is created on the instance with this password and administrator rights.") },
            { "SqlAdminLoginNoteBuiltIn", (fr: "Le compte intégré « sa » de SQL Server reçoit également ce mot de passe.", us: "SQL Server's built-in \"sa\" account also receives this password.") },
            { "LoginRequired", (fr: "Le nom du compte est obligatoire.", us: "The account name is required.") },
            { "LoginTooLong", (fr: "Le nom du compte ne peut pas dépasser 128 caractères.", us: "The account name cannot exceed 128 characters.") },
            { "LoginInvalid", (fr: "Le nom du compte ne peut contenir ni espace ni l'un de ces caractères : ' \" [ ] \\ ; = / %", us: "The account name cannot contain a space or any of these characters: ' \" [ ] \\ ; = / %") },
            { "SqlLoginFailed", (fr: "Le compte « {0} » n'a pas pu être créé sur l'instance ({1}). CytaVex se connectera avec le compte intégré « sa ».", us: "The \"{0}\" account could not be created on the instance ({1}). CytaVex will connect with the built-in \"sa\" account.") },
            { "SaPassword", (fr: "Mot de passe", us: "Password") },
            { "SaPasswordConfirm", (fr: "Confirmer le mot de passe", us: "Confirm password") },
            { "PasswordTooShort", (fr: "Le mot de passe doit contenir au moins 8 caractères.", us: "The password must be at least 8 characters.") },
            { "SaPasswordTooShort", (fr: "Le mot de passe « sa » doit contenir au moins 8 caractères.", us: "The 'sa' password must be at least 8 characters.") },
            { "PasswordMismatch", (fr: "Les mots de passe ne correspondent pas.", us: "The passwords do not match.") },
            { "InstanceRequired", (fr: "Le nom de l'instance est obligatoire.", us: "The instance name is required.") },
            { "PickSqlTitle", (fr: "Choisir le serveur SQL Server", us: "Choose the SQL Server") },
            { "RemoteSqlTitle", (fr: "Serveur distant / Azure SQL", us: "Remote server / Azure SQL") },
            { "RemoteHostLabel", (fr: "Adresse du serveur (ex. monserveur.database.windows.net)", us: "Server address (e.g. myserver.database.windows.net)") },
            { "RemotePortLabel", (fr: "Port", us: "Port") },
            { "RemoteDatabaseLabel", (fr: "Base de données", us: "Database") },
            { "RemoteTrustCert", (fr: "Faire confiance au certificat du serveur (auto-signé — non recommandé)", us: "Trust the server certificate (self-signed — not recommended)") },
            { "RemoteAzureHint", (fr: "Azure SQL : autorisez l'IP de ce poste dans le pare-feu du serveur (portail Azure → Mise en réseau).", us: "Azure SQL: allow this machine's IP in the server firewall (Azure portal → Networking).") },
            { "PortInvalid", (fr: "Le port doit être un nombre entre 1 et 65535.", us: "The port must be a number between 1 and 65535.") },
            { "DatabaseRequired", (fr: "Le nom de la base de données est obligatoire.", us: "The database name is required.") },
            { "ErrAuth", (fr: "Authentification refusée : vérifiez l'utilisateur et le mot de passe SQL.", us: "Authentication failed: check the SQL user and password.") },
            { "ErrAzureFirewall", (fr: "Le pare-feu Azure SQL refuse votre adresse IP. Dans le portail Azure, ajoutez l'adresse IP de ce poste aux règles du pare-feu du serveur, puis réessayez.", us: "The Azure SQL firewall refuses your IP address. In the Azure portal, add this machine's IP to the server firewall rules, then retry.") },
            { "ErrAzureWaking", (fr: "La base Azure SQL est en cours de réveil (mode serverless) — patientez quelques secondes et réessayez.", us: "The Azure SQL database is waking up (serverless) — wait a few seconds and retry.") },
            { "ErrUnreachableAzure", (fr: "Serveur introuvable : vérifiez le nom complet du serveur, le port (1433) et le pare-feu.", us: "Server unreachable: check the full server name, the port (1433) and the firewall.") },
            { "ErrUnreachable", (fr: "Serveur introuvable : vérifiez l'adresse, le port, et que le serveur autorise les connexions distantes.", us: "Server unreachable: check the address, the port, and that the server allows remote connections.") },
            { "DetectedInstances", (fr: "Serveurs détectés", us: "Detected servers") },
            { "Refresh", (fr: "Actualiser", us: "Refresh") },
            { "Searching", (fr: "Recherche des serveurs…", us: "Searching for servers…") },
            { "ServerName", (fr: "Serveur", us: "Server") },
            { "SqlAuth", (fr: "Authentification SQL Server", us: "SQL Server authentication") },
            { "WindowsAuth", (fr: "Authentification Windows", us: "Windows authentication") },
            { "Login", (fr: "Utilisateur", us: "Login") },
            { "Password", (fr: "Mot de passe", us: "Password") },
            { "TestConnection", (fr: "Tester la connexion", us: "Test connection") },
            { "Testing", (fr: "Test en cours…", us: "Testing…") },
            { "ConnectionOk", (fr: "Connexion réussie.", us: "Connection succeeded.") },
            { "ConnectionFailed", (fr: "Échec de la connexion : {0}", us: "Connection failed: {0}") },
            { "ServerRequired", (fr: "Sélectionnez ou saisissez un serveur.", us: "Select or enter a server.") },
            { "TestRequired", (fr: "Testez la connexion avant de continuer.", us: "Test the connection before continuing.") },
            { "ProgressTitle", (fr: "Installation en cours…", us: "Installing…") },
            { "UpdateProgressTitle", (fr: "Mise à jour en cours…", us: "Updating…") },
            { "UninstallProgressTitle", (fr: "Désinstallation en cours…", us: "Uninstalling…") },
            { "AskingForRights", (fr: "Autorisation Windows demandée…", us: "Waiting for Windows permission…") },
            { "RightsRefused", (fr: "Les droits administrateur sont nécessaires pour installer le serveur. Réessayez, ou choisissez « poste de travail ».", us: "Administrator rights are required to install the server. Try again, or choose 'workstation'.") },
            { "Preparing", (fr: "Préparation…", us: "Preparing…") },
            { "DoneTitle", (fr: "Installation terminée", us: "Installation complete") },
            { "UpdateDoneTitle", (fr: "Mise à jour terminée", us: "Update complete") },
            { "UninstallDoneTitle", (fr: "Désinstallation terminée", us: "Uninstall complete") },
            { "DoneText", (fr: "CytaVex Desktop est prêt.", us: "CytaVex Desktop is ready.") },
            { "UpdateDoneText", (fr: "CytaVex Desktop est à jour.", us: "CytaVex Desktop is up to date.") },
            { "UninstallDoneText", (fr: "CytaVex Desktop a été supprimé de cet ordinateur.", us: "CytaVex Desktop has been removed from this computer.") },
            { "FailedTitle", (fr: "L'installation a échoué", us: "Installation failed") },
            { "UninstallFailedTitle", (fr: "La désinstallation a échoué", us: "Uninstall failed") },
            { "FailedTitlePackage", (fr: "L'installation de {0} a échoué", us: "{0} installation failed") },
            { "FailedPackageDetail", (fr: "{0} n'a pas pu être installé — {1}", us: "{0} could not be installed — {1}") },
            { "AiEngineFailed", (fr: "Moteur IA non installé — CytaVex l'est. « Relancer le moteur IA » dans l'icône du serveur retente.", us: "AI engine not installed — CytaVex is. 'Restart the AI engine' in the server icon tries again.") },
            { "AiEngineDownloadFailed", (fr: "Moteur IA non téléchargé — vérifiez la connexion internet. CytaVex est installé ; l'assistance IA reste en mode cloud.", us: "AI engine not downloaded — check the internet connection. CytaVex is installed; AI assistance stays in cloud mode.") },
            { "UninstallTitle", (fr: "Désinstaller CytaVex Desktop", us: "Uninstall CytaVex Desktop") },
            { "AlreadyInstalledTitle", (fr: "Déjà installé", us: "Already installed") },
            { "AlreadyInstalledText", (fr: "CytaVex Desktop est déjà installé sur cet ordinateur.", us: "CytaVex Desktop is already installed on this computer.") },
            { "AlreadyInstalledTextVersion", (fr: "CytaVex Desktop {0} est déjà installé sur cet ordinateur.", us: "CytaVex Desktop {0} is already installed on this computer.") },
            { "AlreadyInstalledNote", (fr: "Les mises à jour arrivent toutes seules : l'application les propose au démarrage.", us: "Updates arrive on their own: the application offers them at startup.") },
            { "UninstallText", (fr: "CytaVex Desktop sera supprimé de cet ordinateur. Les données de la base ne sont pas supprimées.", us: "CytaVex Desktop will be removed from this computer. Database data is not removed.") },
            { "RemoveServerComponents", (fr: "Retirer aussi les composants serveur d'CytaVex (icône de surveillance et ses raccourcis, service temps réel, sauvegarde nocturne, règles de pare-feu)", us: "Also remove CytaVex's server components (monitoring icon and its shortcuts, realtime service, nightly backup, firewall rules)") },
            { "RemoveServerComponentsNote", (fr: "À cocher seulement si ce poste cesse d'être le serveur. Vos données sont conservées ; SQL Server, le moteur IA et AnyDesk restent installés.", us: "Tick this only if this computer stops being the server. Your data is kept; SQL Server, the AI engine and AnyDesk stay installed.") },
            { "RemoveLocalData", (fr: "Effacer aussi mes données locales (réglages, journaux, rapports de plantage, favoris, photos de chantier)", us: "Also erase my local data (settings, logs, crash reports, favourites, site photos)") },
            { "RemoveLocalDataNote", (fr: "Votre base de données n'est PAS touchée : elle reste dans SQL Server. Décochez pour retrouver vos réglages en cas de réinstallation.", us: "Your database is NOT touched: it stays in SQL Server. Untick to keep your settings for a reinstallation.") },
            { "StepAiDownload", (fr: "Téléchargement du moteur IA", us: "Downloading the AI engine") },
            { "StepAiInstall", (fr: "Installation du moteur IA", us: "Installing the AI engine") },
            { "PkgApp", (fr: "CytaVex Desktop", us: "CytaVex Desktop") },
            { "PkgSqlSetup", (fr: "SQL Server Express 2022", us: "SQL Server Express 2022") },
            { "PkgSqlConfig", (fr: "Configuration de SQL Server", us: "SQL Server configuration") },
            { "PkgAnyDesk", (fr: "AnyDesk (assistance à distance)", us: "AnyDesk (remote support)") },
            { "PkgOllamaConfig", (fr: "Configuration du moteur IA", us: "AI engine configuration") },
            { "ComponentsTitle", (fr: "Composants du serveur", us: "Server components") },
            { "OllamaAlreadyInstalledVersion", (fr: "Moteur IA déjà installé (Ollama {0}) : il sera configuré pour le réseau local.", us: "AI engine already installed (Ollama {0}): it will be configured for the local network.") },
            { "OllamaAlreadyInstalled", (fr: "Moteur IA déjà installé : il sera configuré pour le réseau local.", us: "AI engine already installed: it will be configured for the local network.") },
            { "OllamaNotInstalled", (fr: "Aucun moteur IA sur cet ordinateur.", us: "No AI engine on this computer.") },
            { "OllamaCheckingRelease", (fr: "Recherche de la dernière version publiée…", us: "Looking for the latest published version…") },
            { "OllamaWillDownload", (fr: "Ollama {0} sera téléchargé ({1}) puis installé. Connexion internet requise.", us: "Ollama {0} will be downloaded ({1}) and installed. Internet connection required.") },
            { "OllamaWillDownloadUnknownSize", (fr: "La dernière version sera téléchargée (environ 1,5 Go) puis installée. Connexion internet requise.", us: "The latest version will be downloaded (about 1.5 GB) and installed. Internet connection required.") },
            { "OllamaSizeUnknown", (fr: "taille inconnue", us: "unknown size") },
            { "OllamaDownloading", (fr: "Téléchargement du moteur IA (Ollama {0}) — {1}", us: "Downloading the AI engine (Ollama {0}) — {1}") },
            { "OllamaDownloadingUnknownVersion", (fr: "Téléchargement du moteur IA (Ollama) — {0}", us: "Downloading the AI engine (Ollama) — {0}") },
            { "OllamaInstalling", (fr: "Installation du moteur IA (Ollama)…", us: "Installing the AI engine (Ollama)…") },
            { "OllamaFolderLabel", (fr: "Dossier d'installation du moteur", us: "Engine installation folder") },
            { "OllamaFolderRequired", (fr: "Indiquez un dossier d'installation.", us: "Enter an installation folder.") },
            { "OllamaFolderInvalid", (fr: "Dossier impossible à créer. Choisissez-en un dans votre profil : le moteur s'installe sans droits d'administrateur.", us: "This folder cannot be created. Choose one inside your profile: the engine installs without administrator rights.") },
            { "OllamaSkipNote", (fr: "Sans moteur local, l'assistance IA reste en mode cloud.", us: "Without a local engine, AI assistance stays in cloud mode.") },
            { "TrayName", (fr: "CytaVex Serveur", us: "CytaVex Server") },
            { "TrayFirstProbe", (fr: "première sonde…", us: "first probe…") },
            { "TrayStateOk", (fr: "tout répond", us: "all responding") },
            { "TrayStateDegraded", (fr: "dégradé", us: "degraded") },
            { "TrayStateDown", (fr: "en panne", us: "down") },
            { "TrayHover", (fr: "{0} — {1}", us: "{0} — {1}") },
            { "TrayRestartAi", (fr: "Relancer le moteur IA", us: "Restart the AI engine") },
            { "TrayStopAi", (fr: "Arrêter le moteur IA…", us: "Stop the AI engine…") },
            { "TrayStopAiConfirm", (fr: "Arrêter le moteur IA ?\n\nL'assistance IA ne répondra plus sur aucun poste. Le moteur revient au prochain démarrage du serveur, ou tout de suite avec « Relancer le moteur IA ».", us: "Stop the AI engine?\n\nAI assistance will not answer on any workstation any more. The engine comes back at the next server start, or straight away with 'Restart the AI engine'.") },
            { "TrayStartRealtime", (fr: "Démarrer le temps réel", us: "Start realtime") },
            { "TrayStopRealtime", (fr: "Arrêter le temps réel…", us: "Stop realtime…") },
            { "TrayStopRealtimeConfirm", (fr: "Arrêter le temps réel ?\n\nLes postes continuent de travailler normalement. Ils ne verront plus les modifications des autres tout de suite, ni qui consulte quelle page ; la page se met à jour en y revenant. Le service repart au prochain démarrage du serveur, ou tout de suite avec « Démarrer le temps réel ».", us: "Stop realtime?\n\nWorkstations keep working normally. They will no longer see each other's changes straight away, nor who is viewing which page; a page refreshes when you come back to it. The service starts again at the next server start, or straight away with 'Start realtime'.") },
            { "TrayRestartSql", (fr: "Redémarrer SQL Server…", us: "Restart SQL Server…") },
            { "TrayRestartSqlConfirm", (fr: "Redémarrer SQL Server ?\n\nTous les postes CytaVex connectés vont être déconnectés le temps du redémarrage.", us: "Restart SQL Server?\n\nEvery connected CytaVex workstation will be disconnected while it restarts.") },
            { "TrayBackupNow", (fr: "Sauvegarder maintenant", us: "Back up now") },
            { "TrayBackupRunning", (fr: "Sauvegarde en cours…", us: "Backing up…") },
            { "TrayBackupCaption", (fr: "Sauvegarde", us: "Backup") },
            { "TrayRemoteSupport", (fr: "Assistance à distance…", us: "Remote support…") },
            { "TrayRemoteSupportCaption", (fr: "Assistance à distance", us: "Remote support") },
            { "TrayAnyDeskMissing", (fr: "AnyDesk n'est pas installé sur ce serveur.\n\nOuvrir la page de téléchargement ?", us: "AnyDesk is not installed on this server.\n\nOpen the download page?") },
            { "TrayAnyDeskRunning", (fr: "AnyDesk est lancé — le code à communiquer s'affiche dans sa fenêtre.", us: "AnyDesk is running — the code to pass on is shown in its window.") },
            { "TrayOpenLog", (fr: "Ouvrir le journal", us: "Open the log") },
            { "TrayQuit", (fr: "Quitter", us: "Quit") },
            { "TrayQuitConfirm", (fr: "Fermer la surveillance du serveur ?\n\nPlus aucune alerte ne sera affichée, et la sauvegarde nocturne, elle, continue.\n\nPour la rouvrir : menu Démarrer, « CytaVex Serveur » (ou le raccourci du bureau). Elle revient aussi d'elle-même à la prochaine ouverture de session.", us: "Close the server monitor?\n\nNo alert will be shown any more; the nightly backup, for its part, carries on.\n\nTo open it again: Start menu, 'CytaVex Server' (or the desktop shortcut). It also comes back on its own at the next sign-in.") },
            { "SupportCodeIntro", (fr: "Communiquez ce code au support :", us: "Give this code to support:") },
            { "Copy", (fr: "Copier", us: "Copy") },
            { "Copied", (fr: "Copié ✓", us: "Copied ✓") },
            { "ToolSql", (fr: "SQL Server", us: "SQL Server") },
            { "ToolSqlNamed", (fr: "SQL Server ({0})", us: "SQL Server ({0})") },
            { "ToolSqlNoInstance", (fr: "aucune instance locale", us: "no local instance") },
            { "ToolAi", (fr: "Moteur IA", us: "AI engine") },
            { "ToolRealtime", (fr: "Temps réel", us: "Realtime") },
            { "ToolBackup", (fr: "Sauvegarde", us: "Backup") },
            { "ToolDisk", (fr: "Disque", us: "Disk") },
            { "HealthResponds", (fr: "répond", us: "responding") },
            { "HealthNoAnswer", (fr: "ne répond pas", us: "not answering") },
            { "HealthRespondsVersion", (fr: "répond (v{0})", us: "responding (v{0})") },
            { "HealthSqlRunningNoAnswer", (fr: "le service tourne mais ne répond pas", us: "the service is running but not answering") },
            { "HealthSqlStopped", (fr: "service arrêté", us: "service stopped") },
            { "HealthSqlUnreachable", (fr: "injoignable", us: "unreachable") },
            { "HealthRealtimeRunningNoAnswer", (fr: "le service tourne mais ne répond pas", us: "the service is running but not answering") },
            { "HealthRealtimeStopped", (fr: "service arrêté — les postes ne voient plus les modifications des autres", us: "service stopped — workstations no longer see each other's changes") },
            { "HealthRealtimeUnreachable", (fr: "injoignable", us: "unreachable") },
            { "HealthModelMissing", (fr: "modèle manquant : {0}", us: "missing model: {0}") },
            { "HealthModelsMissing", (fr: "modèles manquants : {0}", us: "missing models: {0}") },
            { "HealthModelsComplete", (fr: "modèles au complet", us: "all models present") },
            { "HealthStartupTaskMissing", (fr: "tâche de démarrage absente", us: "startup task missing") },
            { "AlertServiceDown", (fr: "Un service du serveur ne répond plus.", us: "A server service has stopped responding.") },
            { "AlertOneDown", (fr: "{0} ne répond plus.", us: "{0} has stopped responding.") },
            { "AlertManyDown", (fr: "{0} ne répondent plus.", us: "{0} have stopped responding.") },
            { "AlertDegraded", (fr: "Le serveur fonctionne, mais en mode dégradé.", us: "The server is running, but degraded.") },
            { "AlertDegradedNamed", (fr: "Fonctionnement dégradé : {0}.", us: "Running degraded: {0}.") },
            { "AlertRecovered", (fr: "Tout est rentré dans l'ordre.", us: "Everything is back to normal.") },
            { "ListAnd", (fr: "et", us: "and") },
            { "WorkstationsUnknown", (fr: "Postes connectés : —", us: "Connected workstations: —") },
            { "WorkstationsNone", (fr: "Aucun poste connecté", us: "No workstation connected") },
            { "WorkstationsOne", (fr: "1 poste connecté", us: "1 workstation connected") },
            { "WorkstationsMany", (fr: "{0} postes connectés", us: "{0} workstations connected") },
            { "UpdateAvailable", (fr: "Mise à jour disponible : CytaVex {0}", us: "Update available: CytaVex {0}") },
            { "BackupNone", (fr: "Sauvegarde : aucune", us: "Backup: none") },
            { "BackupToday", (fr: "Sauvegarde : aujourd'hui", us: "Backup: today") },
            { "BackupYesterday", (fr: "Sauvegarde : hier", us: "Backup: yesterday") },
            { "BackupDaysAgo", (fr: "Sauvegarde : il y a {0} jours", us: "Backup: {0} days ago") },
            { "DiskFree", (fr: "Disque {0} : {1} libres", us: "Disk {0}: {1} free") },
            { "ModelsNoneLoaded", (fr: "Modèles IA : aucun en mémoire", us: "AI models: none in memory") },
            { "ModelsLoaded", (fr: "Modèles IA : {0}", us: "AI models: {0}") },
            { "Gigabytes", (fr: "{0} Go", us: "{0} GB") },
            { "BackupNoInstance", (fr: "Aucune instance SQL Server locale.", us: "No local SQL Server instance.") },
            { "BackupNoUserDatabase", (fr: "Aucune base métier à sauvegarder.", us: "No business database to back up.") },
            { "BackupPartial", (fr: "{0} base(s) sauvegardée(s), ÉCHEC pour : {1}. Voir le journal.", us: "{0} database(s) backed up, FAILED for: {1}. See the log.") },
            { "BackupOne", (fr: "1 base sauvegardée.", us: "1 database backed up.") },
            { "BackupMany", (fr: "{0} bases sauvegardées.", us: "{0} databases backed up.") },
            { "BackupFailed", (fr: "La sauvegarde a échoué : {0}", us: "Backup failed: {0}") },
        };

        /// <summary>Returns the key's text in the active language. It falls back to the other
        /// language when that text is empty, and to the key itself when the key is unknown.</summary>
        public static string T(string key)
        {
            (string fr, string us) row;
            // The key lookup is case-sensitive because Texts uses the default string comparer. "title"
            // does not find "Title" and is returned as the key itself.
            if (key == null || !Texts.TryGetValue(key, out row))
            {
                // A null key yields an empty string instead of null or an exception. An unknown
                // key is returned unchanged, so a misspelt key such as "Titel" for "Title" shows
                // the raw key on screen rather than throwing KeyNotFoundException. Because a key
                // added with a different case is also unknown, the same thing happens for "title".
                // No fallback to the other language happens here, since there is no row to fall
                // back within.
                return key ?? string.Empty;
            }
            // Picks the column by the current flag. With French active, T("Next") returns
            // "Suivant"; after UseCulture is given an English culture, the same call returns
            // "Next". The flag is read once here and again below, so this lookup runs against a
            // single language choice unless UseCulture runs in between on another thread.
            string text = _french ? row.fr : row.us;
            // IsNullOrEmpty treats only null and "" as missing. A text made of spaces counts as
            // present and is returned as it is, so a column filled with a blank space shows as
            // blank rather than falling back.
            if (string.IsNullOrEmpty(text))
            {
                // Showing the other language is preferred to showing the key: a row whose fr text
                // is empty shows its English text to French users, and a row whose us text is
                // empty shows French to English users.
                text = _french ? row.us : row.fr;   // fall back to the other language
            }
            // The key itself comes back only when both columns are empty, matching the unknown-key
            // case. For a non-null key, T therefore never returns null: it returns either a filled
            // text or the key.
            return string.IsNullOrEmpty(text) ? key : text;
        }

        /// <summary>Formats a localized string with positional arguments in the active culture.</summary>
        public static string F(string key, params object[] args)
        {
            // The text is looked up first and then formatted with Culture, which sets decimal
            // separators and date formats for the arguments, not the wording. F("BackupDaysAgo",
            // 3) gives "Sauvegarde : il y a 3 jours" in French and "Backup: 3 days ago" in
            // English. F("Gigabytes", 1.5) gives "1,5 Go" or "1.5 GB". Extra arguments are
            // ignored. Too few for the text's placeholders make string.Format throw
            // FormatException, and an explicit null array throws ArgumentNullException. An unknown
            // key is formatted as though it were the text itself.
            return string.Format(Culture, T(key), args);
        }
    }
}
