/*
 * Checks the login service against a real database. Each test creates its own distinctly named
 * user through the user manager and then logs in through a fresh scope. The tests cover that
 * unknown names and wrong passwords get one refusal, that inactive users are refused and that
 * repeated failures lock the account. A successful login by name or by email must carry the id,
 * name, email and role claims and clear the failure count.
 */
using System.Security.Claims;
using CytaVex.Authorization;
using CytaVex.Authorization.Roles;
using CytaVex.Authorization.Users;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Domain.Tests.Database;

public class LoginServiceTests(PlatformDatabase database) : IClassFixture<PlatformDatabase>
{
    /// <summary>
    /// Normalises the names before creating the user. It then optionally adds the user to a role,
    /// creating the role only when no role of that name exists yet, so tests can share a role name.
    /// </summary>
    private async Task<User> NewUserAsync(string userName, string password, bool isActive = true, string role = null)
    {
        using var scope = database.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager>();
        var user = new User { UserName = userName, Name = userName, Surname = "Test", EmailAddress = userName + "@cytavex.test", IsActive = isActive };
        user.SetNormalizedNames();
        await users.CreateAsync(user, password);
        if (role != null)
        {
            var roles = scope.ServiceProvider.GetRequiredService<RoleManager>();
            if (await roles.FindByNameAsync(role) == null)
                await roles.CreateAsync(new Role(null, role, role));
            await users.AddToRoleAsync(user, role);
        }
        return user;
    }

    private async Task<LoginResult> LoginAsync(string userNameOrEmail, string password)
    {
        using var scope = database.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<LoginService>().LoginAsync(userNameOrEmail, password);
    }

    [Fact]
    public async Task An_unknown_user_and_a_wrong_password_get_the_same_refusal()
    {
        await NewUserAsync("samia", "Chantier-2026");

        Assert.Equal(LoginStatus.InvalidUserNameOrPassword, (await LoginAsync("nobody", "Chantier-2026")).Status);
        // This password differs from the real one only in case, so password comparison must be
        // case-sensitive.
        Assert.Equal(LoginStatus.InvalidUserNameOrPassword, (await LoginAsync("samia", "chantier-2026")).Status);
    }

    [Fact]
    public async Task An_inactive_user_is_refused_even_with_the_right_password()
    {
        await NewUserAsync("karim", "Promotion-2026", isActive: false);

        Assert.Equal(LoginStatus.UserIsNotActive, (await LoginAsync("karim", "Promotion-2026")).Status);
    }

    [Fact]
    public async Task Five_wrong_passwords_lock_the_account_out()
    {
        await NewUserAsync("nadia", "Lotissement-2026");
        // Five failures are enough: the sixth attempt, with the right password, is refused as
        // locked out.
        for (var attempt = 0; attempt < 5; attempt++)
            await LoginAsync("nadia", "wrong");

        Assert.Equal(LoginStatus.LockedOut, (await LoginAsync("nadia", "Lotissement-2026")).Status);
    }

    [Fact]
    public async Task A_user_logs_in_by_name_or_email_with_id_name_email_and_role_claims()
    {
        var user = await NewUserAsync("yacine", "Residence-2026", role: "Commercial");
        // A failure is recorded first, so the final assertion shows that a successful login resets
        // the failure count to zero.
        await LoginAsync("yacine", "wrong");

        // The upper-case email still matches, and the email claim comes back in the lower case it
        // was stored in.
        var result = await LoginAsync("YACINE@cytavex.test", "Residence-2026");

        Assert.Equal(LoginStatus.Success, result.Status);
        Assert.Equal(user.Id.ToString(), result.Identity.FindFirst(ClaimTypes.NameIdentifier)?.Value);
        Assert.Equal("yacine", result.Identity.Name);
        Assert.Equal("yacine@cytavex.test", result.Identity.FindFirst(ClaimTypes.Email)?.Value);
        Assert.Equal("Commercial", result.Identity.FindFirst(ClaimTypes.Role)?.Value);
        Assert.Equal(0, result.User.AccessFailedCount);
    }
}
