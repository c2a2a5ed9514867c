/*
 * Checks end to end that the campaign editor's token hint, used word for word as the body, gets
 * filled for each recipient. It first points the SMTP settings at a local netDumbster server on a
 * free port and verifies them with a test mail. It then captures a lead with a tagged e-mail, and
 * saves and sends a campaign to a segment filtered on website source. Finally it looks for the
 * recipient's client name in the mail that reached that address. The earlier settings are saved
 * again in finally, whether or not the test passed.
 */
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.Module.Crm.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Clients;
using CytaVex.Crm;
using static CytaVex.Apps.Tests.CrmJobTests;

namespace CytaVex.Apps.Tests;

/// <summary>The campaign editor's hint names the tokens that the sender fills.</summary>
public class CampaignTokenHintTests
{
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    // A campaign written with the tokens the editor's hint gives reaches its client with his name in it
    [AvaloniaFact]
    public async Task A_campaign_written_with_the_hints_tokens_goes_out_with_the_clients_name()
    {
        await SignedIn.MasterAsync();
        var port = FreePort();
        using var smtp = netDumbster.smtp.SimpleSmtpServer.Start(port);
        var settings = Service<ISmtpSettingsAppService>();
        // The server is set back afterwards: the campaign test starts from an unverified one.
        var previous = await settings.GetAsync();
        try
        {
            await settings.SaveAsync(new SmtpSettingsDto { Host = "localhost", Port = port, Security = CytaVex.Security.SmtpSecurity.None, FromAddress = "agency@example.test" });
            // Sending a test mail is what makes the server count as verified; without it the
            // campaign is refused, as the campaign test in CrmJobTests shows.
            await settings.SendTestAsync("office@example.test");
            // Six hex characters of a new GUID make the surname, subject and address unique, so
            // the Single lookups below find only this run's data.
            var tag = Guid.NewGuid().ToString("N")[..6];
            var email = "yasmine" + tag + "@example.test";
            await Service<ILeadIntakeAppService>().CaptureAsync(new IncomingLeadDto
            {
                FirstName = "Yasmine", LastName = "Hint" + tag, Phone = "05" + Random.Shared.Next(10000000, 99999999), Email = email,
            });

            var editor = await LoadedAsync(Create<AddEditCampaignViewModel>(new CampaignEditorContext(null, new SegmentFilterDto { Source = ClientSource.Website })));
            editor.Name = editor.Subject = "Portes ouvertes " + tag;
            // The body is exactly the hint, so the test fails if the hint names a token that the
            // sender leaves unfilled.
            editor.Body = editor.TokenHint;
            await editor.SaveAndSendCommand.Execute();
            Assert.False(editor.HasError, editor.EditorError);

            var campaign = (await Service<ICampaignAppService>().GetAllAsync()).Single(c => c.Name == editor.Name);
            var recipient = (await Service<ICampaignAppService>().GetRecipientsAsync(campaign.Id)).Single(r => r.Email == email);
            var mail = smtp.ReceivedEmail.Single(m => m.ToAddresses.Any(a => a.Address == email));
            // The quoted-printable soft line breaks "=\r\n" are removed first, so a name wrapped
            // across two encoded lines still matches.
            Assert.Contains(recipient.ClientName, mail.MessageParts[0].BodyData.Replace("=\r\n", string.Empty));
        }
        finally
        {
            await settings.SaveAsync(previous);
        }
    }
}
