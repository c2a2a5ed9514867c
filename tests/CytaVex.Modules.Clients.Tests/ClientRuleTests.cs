/*
 * Checks the rules that client creation and messaging rest on. These are the full client form's
 * checks, the quick-add slider that other modules get through IClientQuickAddFactory, and the
 * e-mail form's refusals to send. Host stands in for the calling module and records what the
 * slider reports back, so the test can see whether a client was created and the view closed.
 */
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.Module.Clients.Services;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.ViewModels.Interfaces;
using CytaVex.Clients;
using CytaVex.Crm.Dtos;
using static CytaVex.Modules.Clients.Tests.ClientJobTests;

namespace CytaVex.Modules.Clients.Tests;

/// <summary>The rules and error paths the client jobs rest on.</summary>
public class ClientRuleTests
{
    /// <summary>
    /// Records the id passed to OnClientCreatedAsync and whether CloseAddClientView was called.
    /// Both methods finish at once.
    /// </summary>
    private sealed class Host : IClientAdderViewModel
    {
        public Guid? Created { get; private set; }
        public bool Closed { get; private set; }
        public Task OnClientCreatedAsync(Guid clientId) { Created = clientId; return Task.CompletedTask; }
        public Task CloseAddClientView() { Closed = true; return Task.CompletedTask; }
    }

    [AvaloniaFact]
    public async Task The_client_form_checks_the_party_type_names_and_the_phone()
    {
        await MasterAsync();
        var form = await Loaded(ApplicationServiceProvider.CreateInstance<AddClientViewModel>());

        // The names are already valid, so the failure and its error text come from the phone
        // alone.
        form.Client.Phone = "not a phone";
        form.Client.FirstName = "Ali";
        form.Client.LastName = "RULES";
        Assert.False(await form.SaveAsync());
        Assert.Contains("phone", form.Error, StringComparison.OrdinalIgnoreCase);

        form.Client.Phone = "0550001111";
        // With a valid phone, marking the client a legal entity makes a legal name required. Only
        // once LegalName is set does SaveAsync return true, and form.Error is shown as the failure
        // message otherwise.
        form.Client.IsLegalEntity = true;
        Assert.False(await form.SaveAsync());
        Assert.Contains("Legal name", form.Error);

        form.Client.LegalName = "SARL Rules";
        Assert.True(await form.SaveAsync(), form.Error);
    }

    [AvaloniaFact]
    public async Task The_quick_form_of_other_modules_creates_a_client_only_with_names_and_phone()
    {
        await MasterAsync();
        var host = new Host();
        var slider = (AddClientSliderViewModel)ApplicationServiceProvider.ResolveService<IClientQuickAddFactory>().Create(host);

        slider.FirstName = "Quick";
        slider.LastName = "SLIDER";
        // Without a phone the save creates nothing and host.Created stays null. With a phone, the
        // host receives the new id and is told to close.
        await slider.SaveCommand.Execute();
        Assert.Null(host.Created);

        slider.PhoneNumber = "0550002222";
        await slider.SaveCommand.Execute();
        Assert.NotNull(host.Created);
        Assert.True(host.Closed);
        var stored = await ApplicationServiceProvider.CreatePerCallService<IClientAppService>().GetClientByIdAsync(host.Created!.Value);
        // The stored country is "Algérie" even though the slider never set one.
        Assert.Equal("Algérie", stored.Country);
    }

    // The e-mail form fills a template and refuses to send without an address or with an
    // unfilled field not yet confirmed
    [AvaloniaFact]
    public async Task The_email_form_fills_the_template_and_refuses_what_it_must_not_send()
    {
        await MasterAsync();
        // The address is empty and the field map holds only contact.firstName, so the body's
        // {contact.unknown} stays unresolved.
        var context = new SendEmailContext("", "Amina KADRI",
            new Dictionary<string, string> { ["contact.firstName"] = "Amina" }, PartyRef.Client(Guid.NewGuid()));
        var email = await Loaded(ApplicationServiceProvider.CreateInstance<SendEmailViewModel>(context));
        email.Subject = "Bonjour {contact.firstName}";
        email.Body = "Votre dossier {contact.unknown}";
        await Until(() => email.HasUnresolved);
        Assert.Contains("contact.unknown", email.UnresolvedText);

        // The first send is refused with an error because there is no address.
        await email.SendCommand.Execute();
        Assert.True(email.IsMessageAnError);
        var noAddress = email.Message;

        // Once an address is given, the send stops instead to ask for confirmation of the
        // unresolved field, and the message changes accordingly.
        email.ToAddress = "amina@example.test";
        await email.SendCommand.Execute();
        Assert.True(email.IsConfirmingUnresolved);
        Assert.NotEqual(noAddress, email.Message);
    }
}
