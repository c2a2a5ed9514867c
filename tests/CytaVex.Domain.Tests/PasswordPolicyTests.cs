/*
 * Checks which verdict the password policy gives for each kind of weak password, and which
 * language key names each refusal.
 */
using CytaVex.Users;

namespace CytaVex.Domain.Tests;

public class PasswordPolicyTests
{
    [Theory]
    [InlineData("  abc   ", "marie", PasswordVerdict.TooShort)]
    [InlineData("administrateur", "marie", PasswordVerdict.KnownDefault)]
    [InlineData("Marie.Dupont", "marie.dupont", PasswordVerdict.SameAsUserName)]
    [InlineData("x-marie-2026!", "marie", PasswordVerdict.SameAsUserName)]
    [InlineData("x-bob-2026!", "bob", PasswordVerdict.Ok)]
    public void Check_refuses_each_weak_password_with_its_reason(string password, string userName, PasswordVerdict expected)
    {
        Assert.Equal(expected, PasswordPolicy.Check(password, userName));
    }

    [Fact]
    public void Check_refuses_a_password_longer_than_the_maximum()
    {
        Assert.Equal(PasswordVerdict.TooLong, PasswordPolicy.Check(new string('k', PasswordPolicy.MaximumLength + 1), "marie"));
    }

    [Fact]
    public void Check_reports_the_current_password_as_unchanged_only_once_it_passes_the_rules()
    {
        // Unchanged is reported only for a password that passes the other rules; a weak current
        // password still gets its weakness as the verdict.
        Assert.Equal(PasswordVerdict.Unchanged, PasswordPolicy.Check("Solide-2026", "marie", isCurrentPassword: true));
        Assert.Equal(PasswordVerdict.KnownDefault, PasswordPolicy.Check("password", "marie", isCurrentPassword: true));
    }

    [Fact]
    public void MessageKey_names_the_language_key_of_each_refusal()
    {
        Assert.Equal("PasswordTooShort", PasswordPolicy.MessageKey(PasswordVerdict.TooShort));
        Assert.Equal("PasswordIsTheUserName", PasswordPolicy.MessageKey(PasswordVerdict.SameAsUserName));
        // Ok is not a refusal, so its key is empty.
        Assert.Equal(string.Empty, PasswordPolicy.MessageKey(PasswordVerdict.Ok));
    }
}
