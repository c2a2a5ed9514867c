/*
 * Hooks the financing feature into the host application. On startup it runs a daily credit-file
 * reminder pass in the background, it adds one menu entry and it adds no permissions. The
 * background task waits, reads the last-run date from the shared app settings, calls the reminder
 * service, then stamps and saves the date.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Financing;
using CytaVex.Modularity;
using CytaVex.Modules.Financing.ViewModels;

namespace CytaVex.Modules.Financing
{
    public class FinancingModule : FeatureModuleBase
    {
        /// <summary>
        ///     Passe unique au premier démarrage du jour : génère les relances de dossiers de crédit sans
        ///     activité depuis un délai paramétrable. Différée de deux minutes pour ne pas retarder le lancement.
        /// </summary>
        public override Task OnAppStartedAsync(IServiceProvider services)
        {
            // Nothing awaits this task, so its own try/catch is the only place its exceptions get
            // handled.
            Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(120));
                    var settings = AppSettingsManager.Instance;
                    var lastRun = settings.Settings.CreditRemindersLastRun?.Date;
                    // Only the date parts are compared, so a run stamped late yesterday still
                    // allows today's pass. A null date means no pass has run yet.
                    if (lastRun.HasValue && lastRun.Value >= DateTime.Today)
                    {
                        return;
                    }

                    var run = await ApplicationServiceProvider.CreatePerCallService<ICreditReminderService>()
                        .GenerateAsync();
                    // The stamp is written only after GenerateAsync succeeds. If it throws, the
                    // catch logs the error and the next startup retries.
                    settings.Settings.CreditRemindersLastRun = DateTime.Now;
                    await settings.SaveSettings();
                    AppLog.Information(
                        "Relances crédit quotidiennes : {Created} créées, {Updated} rafraîchies",
                        run.Created, run.Updated);
                }
                catch (Exception ex)
                {
                    AppLog.Error(ex, "Passe quotidienne des relances de dossiers de crédit");
                }
            });
            // Returns at once, before the delayed pass runs.
            return Task.CompletedTask;
        }

        public override IEnumerable<MenuContribution> GetMenuContributions()
        {
            return
            [
                new MenuContribution
                {
                    // Shown only to users holding the view permission below.
                    PageViewModelType = typeof(CreditFilesViewModel),
                    Text = "CreditFiles",
                    IconResourceKey = "CashierIcon",
                    Order = 61,
                    Category = "Sales",
                    RequiredPermission = "Permissions.Financing.CreditFiles.View"
                }
            ];
        }

        public override IEnumerable<PermissionContribution> GetPermissionContributions()
        {
            return [];
        }
    }
}
