using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.Module.Crm.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Clients;
using CytaVex.Crm;
using static CytaVex.Apps.Tests.CrmJobTests;

namespace CytaVex.Apps.Tests;

public class CampaignRecipientErrorTests
{
    // A recipient the send could not reach shows its cause in words in the campaign's overview, which the sidebar then names among its recents
    [AvaloniaFact]
    public async Task A_recipient_not_reached_shows_the_cause_in_words()
    {
        await SignedIn.MasterAsync();
        var settings = ApplicationServiceProvider.CreatePerCallService<ISmtpSettingsAppService>();
        var previous = await settings.GetAsync();
        try
        {
            // A server saved but never tested: the send refuses each recipient.
            await settings.SaveAsync(new SmtpSettingsDto { Host = "localhost", Port = 9, Security = CytaVex.Security.SmtpSecurity.None, FromAddress = "agency@example.test" });
            var tag = Guid.NewGuid().ToString("N")[..6];
            await ApplicationServiceProvider.CreatePerCallService<ILeadIntakeAppService>().CaptureAsync(new IncomingLeadDto
            {
                FirstName = "Nadia", LastName = "Err" + tag, Phone = "05" + Random.Shared.Next(10000000, 99999999), Email = "nadia" + tag + "@example.test",
            });
            var editor = await LoadedAsync(Create<AddEditCampaignViewModel>(new CampaignEditorContext(null, new SegmentFilterDto { Source = ClientSource.Website })));
            editor.Name = editor.Subject = "Relance " + tag;
            editor.Body = "Bonjour";
            await editor.SaveAndSendCommand.Execute();

            var campaign = (await ApplicationServiceProvider.CreatePerCallService<ICampaignAppService>().GetAllAsync()).Single(c => c.Name == editor.Name);
            var overview = Create<CampaignOverviewViewModel>(new CampaignOverviewContext(campaign.Id));
            _ = SlidingContentService.Instance.OpenSlidingContentAsync(overview);
            await LoadedAsync(overview);
            SlidingContentService.Instance.CloseSlidingContent(overview);
            var row = overview.Recipients.First(r => r.HasError);
            Assert.Equal(LanguageLocalizer.Instance["SmtpNotVerified"], row.ErrorText);
            // Opened in the side panel, the campaign joins the sidebar's recents under its name once loaded.
            Assert.Equal(campaign.Name, CytaVex.Apps.MVVM.Data.SidebarWorkspaceStore.Instance.Recents.First().Name);
        }
        finally
        {
            await settings.SaveAsync(previous);
        }
    }
}
