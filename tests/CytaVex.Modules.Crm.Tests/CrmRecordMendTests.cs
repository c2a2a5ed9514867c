/*
 * Covers four CRM record jobs as a user meets them: the deal editor's client picker text, a new
 * company in the companies tab, a one-off e-mail from a client record, and the source report.
 * Clients here come straight from IClientAppService.CreateAsync rather than lead capture. View
 * models come from the Create and LoadedAsync helpers in CrmJobTests. The e-mail test points SMTP
 * at a local netDumbster server, verifies it, and saves the earlier settings back in finally.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.Module.Crm.ViewModels;
using CytaVex.Apps.Module.Crm.Views;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Company;
using CytaVex.Company.Services;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;
using static CytaVex.Apps.Tests.CrmJobTests;

namespace CytaVex.Apps.Tests;

/// <summary>The deal editor's client box, the companies list, the record's one-off e-mail and the source report, as a user meets them.</summary>
public class CrmRecordMendTests
{
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// Creates the client and reads it back as GetClientDto, whose Id and FullName the tests
    /// compare against.
    /// </summary>
    private static async Task<GetClientDto> NewClientAsync(string lastName)
    {
        // The last name already carries a GUID fragment, so the lowercased e-mail built from it is
        // unique too.
        var created = await Service<IClientAppService>().CreateAsync(new CreateClientDto
        {
            FirstName = "Sami", LastName = lastName, Phone = "0552" + Random.Shared.Next(100000, 999999), Email = lastName.ToLowerInvariant() + "@example.test",
        });
        return await Service<IClientAppService>().GetClientByIdAsync(created.Id);
    }

    // The deal editor's client box shows the client's name, not a type name.
    [AvaloniaFact]
    public async Task The_deal_editor_shows_the_chosen_clients_name()
    {
        await SignedIn.MasterAsync();
        var client = await NewClientAsync("PICKER" + Guid.NewGuid().ToString("N")[..4]);
        var editor = await LoadedAsync(Create<AddEditDealViewModel>(new DealEditorContext(null, client.Id)));
        var window = new Window { Content = new AddEditDealView { DataContext = editor, ViewModel = editor }, Height = 800 };
        window.Show();
        // Running the dispatcher's pending jobs lets layout and bindings settle before the
        // picker's text is read.
        Dispatcher.UIThread.RunJobs();

        // The first EntityPicker in the visual tree is taken to be the client box.
        var picker = window.GetVisualDescendants().OfType<EntityPicker>().First();
        Assert.Equal(client.FullName, picker.Text);
        window.Close();
    }

    // A new company with its administrator appears in the companies list.
    [AvaloniaFact]
    public async Task A_new_company_with_its_admin_appears_in_the_companies_list()
    {
        await SignedIn.MasterAsync();
        var editor = await LoadedAsync(Create<AddEditCompanyViewModel>());
        editor.CompanyName = "Société " + Guid.NewGuid().ToString("N")[..6];
        editor.Address = "12 rue Didouche";
        await editor.SaveCommand.Execute();

        var list = await LoadedAsync(Create<CompaniesManagerTabViewModel>());
        Assert.Contains(list.Companies, c => c.Name == editor.CompanyName);
    }

    // The record's one-off e-mail fills the company's and the client's placeholders.
    [AvaloniaFact]
    public async Task The_records_one_off_email_goes_out_with_the_company_name_in_its_subject()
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
            await settings.SendTestAsync("office@example.test");

            var client = await NewClientAsync("MAIL" + Guid.NewGuid().ToString("N")[..4]);
            var overview = await LoadedAsync(ApplicationServiceProvider.CreateInstance<ClientOverviewViewModel>(client));
            SendEmailViewModel mail = null;
            // The handler keeps only the first SendEmailViewModel opened as sliding content; the
            // ??= stops later openings from replacing it.
            EventHandler<SlidingContent> grab = (_, content) => mail ??= content.ContentVm as SendEmailViewModel;
            SlidingContentService.Instance.OpenSlidingContentEvent += grab;
            // The command's task is held rather than awaited, so the e-mail panel can be driven in
            // the meantime; it is awaited once the mail has been sent.
            var opened = overview.SendMessageCommand.Execute().ToTask();
            for (var wait = 0; wait < 100 && mail?.IsLoaded != true; wait++)
                await Task.Delay(50);
            // The handler is removed so that sliding content opened by later tests never reaches
            // this closure.
            SlidingContentService.Instance.OpenSlidingContentEvent -= grab;
            await LoadedAsync(mail);

            // The template is chosen by its exact subject, which holds the company-name
            // placeholder checked at the end.
            mail.SelectedTemplate = mail.Templates.Single(t => t.Subject == "{societe.nom} — suite à notre échange");
            // The client's first-name placeholder must already be resolved, so it can't appear
            // among the unresolved ones.
            Assert.DoesNotContain("{client.prenom}", mail.UnresolvedText);
            await mail.SendCommand.Execute();
            if (!opened.IsCompleted) await mail.SendCommand.Execute(); // "send anyway" for the template's other placeholders
            await opened;

            var company = await Service<ICompanyService>().GetAsync(ApplicationServiceProvider.ResolveService<ICompanyContextService>().CurrentCompanyId!.Value);
            var timeline = await Service<IPartyInteractionAppService>().GetTimelineAsync(PartyRef.Client(client.Id));
            // The timeline entry's subject must have the current company's name in place of the
            // placeholder.
            Assert.Contains(timeline, i => i.Type == InteractionType.Email && i.Subject == company.Name + " — suite à notre échange");
        }
        finally
        {
            await settings.SaveAsync(previous);
        }
    }

    // The CRM report lists each source once.
    [AvaloniaFact]
    public async Task The_crm_report_lists_each_source_once()
    {
        await SignedIn.MasterAsync();
        await NewClientAsync("SOURCE" + Guid.NewGuid().ToString("N")[..4]);
        var reports = await LoadedAsync(Create<CrmReportsViewModel>());

        // A client created without a source must be counted under the localized label for Unknown.
        Assert.Contains(reports.Sources, s => s.Label == Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[nameof(ClientSource.Unknown)]);
        // Comparing the label count with the distinct label count fails if any source appears
        // twice.
        Assert.Equal(reports.Sources.Count, reports.Sources.Select(s => s.Label).Distinct().Count());
    }
}
