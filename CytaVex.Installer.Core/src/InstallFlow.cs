using System;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// The installer wizard state machine, side-effect-free so the UX floor is
    /// testable. Only legal transitions are taken; anything else is a bug and
    /// throws.
    ///
    ///   Welcome --Next--> Options --Install--> Progress --Succeeded--> Success
    ///      \--Cancel--> Failure  \--Back--> Welcome    \--Failed--> Failure
    ///                            \--Cancel--> Failure
    /// </summary>
    public sealed class InstallFlow
    {
        public InstallPage Page { get; private set; }

        /// <summary>True while the Progress page runs.</summary>
        public bool IsBusy { get; private set; }

        /// <summary>
        /// Set when Install is pressed with invalid options; null otherwise.
        /// </summary>
        public string? ValidationError { get; private set; }

        /// <summary>Whether SQL Express is to be installed.</summary>
        public bool InstallSqlExpress { get; set; }

        public void Handle(FlowEvent flowEvent)
        {
            switch (Page)
            {
                case InstallPage.Welcome when flowEvent == FlowEvent.Next:
                    Page = InstallPage.Options;
                    break;
                case InstallPage.Welcome when flowEvent == FlowEvent.Cancel:
                    Page = InstallPage.Failure;
                    break;

                case InstallPage.Options when flowEvent == FlowEvent.Back:
                    Page = InstallPage.Welcome;
                    break;
                // A failed check leaves the wizard on Options with ValidationError set, and IsBusy
                // stays false.
                case InstallPage.Options when flowEvent == FlowEvent.Install:
                    // Assigned on every Install press, so a later valid attempt clears an earlier
                    // error.
                    ValidationError = ValidateOptions();
                    if (ValidationError != null)
                        break;
                    Page = InstallPage.Progress;
                    // IsBusy is set only on entering Progress and cleared on both its exits, so it
                    // is true exactly while Progress shows.
                    IsBusy = true;
                    break;
                case InstallPage.Options when flowEvent == FlowEvent.Cancel:
                    Page = InstallPage.Failure;
                    break;

                case InstallPage.Progress when flowEvent == FlowEvent.Succeeded:
                    Page = InstallPage.Success;
                    IsBusy = false;
                    break;
                case InstallPage.Progress when flowEvent == FlowEvent.Failed:
                    Page = InstallPage.Failure;
                    IsBusy = false;
                    break;

                // Success and Failure accept no event at all, and Progress ignores Back and
                // Cancel, so any such event throws here.
                default:
                    throw new InvalidOperationException(
                        $"Illegal installer transition: {flowEvent} on {Page}.");
            }
        }

        private string? ValidateOptions()
        {
            // With SQL Express off the SQL fields are not checked, whatever they hold.
            if (!InstallSqlExpress)
                return null;

            if (string.IsNullOrWhiteSpace(SqlInstanceName))
                return Loc.T("InstanceRequired");

            // SqlAccount.Validate returns a resource key, not display text, which is translated
            // here.
            var accountError = SqlAccount.Validate(SqlLogin);
            if (accountError != null)
                return Loc.T(accountError);

            // Length counts UTF-16 code units; eight characters is the minimum accepted, so
            // "abcdefg" fails and "abcdefgh" passes.
            if (SqlSaPassword == null || SqlSaPassword.Length < 8)
                return Loc.T("SaPasswordTooShort");

            return null;
        }

        // SQL Express choices collected before Install.
        public string SqlInstanceName { get; set; } = "CYTAVEX";

        /// <summary>The SQL login name.</summary>
        public string SqlLogin { get; set; } = "sa";

        /// <summary>The SQL password; at least 8 characters.</summary>
        public string SqlSaPassword { get; set; } = string.Empty;
    }
}
