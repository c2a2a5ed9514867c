/*
 * Integration tests showing that saves made through one shared DI scope persist. The first test
 * edits a facade, adds a mode, edits that mode and adds another. The second resets a user's
 * password and then deletes the user. In each case the stored result is read back through
 * ApplicationServiceProvider rather than through the test's own scope, and a save that fails or is
 * lost shows up as a failed assertion.
 */
using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Tests;
using CytaVex.Modules.Settings.ViewModels.Tabs.User;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes;
using CytaVex.Users;
using CytaVex.Users.Dto;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Modules.Settings.Tests;

/// <summary>Saves of a settings tab that keeps one scope.</summary>
public class SettingsSaveMendTests : IDisposable
{
    // The tab's scope: its context keeps the rows it read and saved.
    private IServiceScope _scope;

    public void Dispose() => _scope?.Dispose();

    /// <summary>
    /// Every service comes from a single scope, created lazily on first use and disposed with the
    /// test. Data read through one service therefore stays in the same context that later saves go
    /// through.
    /// </summary>
    private T Service<T>() => (_scope ??= ShellSession.Services.CreateScope()).ServiceProvider.GetRequiredService<T>();

    [AvaloniaFact]
    public async Task An_edited_facade_and_a_mode_edited_after_its_add_are_stored_and_the_next_add_works()
    {
        await SignedIn.MasterAsync();
        var facades = Service<IApartmentFacadeAppService>();
        var modes = Service<IModeAppService>();
        var facade = (await facades.GetAllFacadeShortListAsync()).First();
        facade.Name = "Façade est";
        await facades.AddOrUpdateAsync(facade);
        await modes.AddOrUpdateAsync(new GetAppartmentSettingShortDto { Name = "Duplex" });
        // The new mode is looked up by name to get a DTO carrying its assigned identity, then
        // renamed and saved back through the same service.
        var mode = (await modes.GetAlModeShortListAsync()).Single(m => m.Name == "Duplex");
        mode.Name = "Triplex";
        await modes.AddOrUpdateAsync(mode);
        await modes.AddOrUpdateAsync(new GetAppartmentSettingShortDto { Name = "Simplex" });

        // The facade's new name and its unchanged CreationTime must both be stored. Among the
        // modes, Triplex and Simplex must exist and Duplex must be gone, which shows the edit
        // replaced the added row.
        var stored = ApplicationServiceProvider.ResolveService<IApartmentFacadeAppService>();
        Assert.Contains(await stored.GetAllFacadeShortListAsync(), f => f.Id == facade.Id && f.Name == "Façade est" && f.CreationTime == facade.CreationTime);
        var names = (await ApplicationServiceProvider.ResolveService<IModeAppService>().GetAlModeShortListAsync()).Select(m => m.Name).ToList();
        Assert.Contains("Triplex", names);
        Assert.Contains("Simplex", names);
        Assert.DoesNotContain("Duplex", names);
    }

    // The users tab read the user before the reset, which runs in the dialog's own scope
    [AvaloniaFact]
    public async Task A_user_whose_password_was_just_reset_is_deleted()
    {
        await SignedIn.MasterAsync();
        var users = Service<IUserAppService>();
        var user = await users.CreateAsync(new CreateUserDto { UserName = "karim", Name = "Karim", Surname = "Haddad", EmailAddress = "karim@tizi.dz", Password = "Karim-2026!" });
        // This listing loads the new user into the test scope before the reset happens elsewhere.
        await users.GetAllAsync(new PagedUserResultRequestDto { MaxResultCount = 100 });

        var reset = ApplicationServiceProvider.CreateInstance<ResetPasswordDialogWindowViewModel>(user);
        reset.NewPassword = reset.ConfirmPassword = "Other-2026!";
        Assert.True(await reset.ResetAsync(null));
        // The delete runs through the scope that read the user before the reset, and the final
        // listing must no longer contain that user's Id.
        await users.DeleteAsync(user.Id);

        Assert.DoesNotContain(await ApplicationServiceProvider.ResolveService<IUserAppService>().GetAllUsers(), u => u.Id == user.Id);
    }
}
