using CytaVex.Accounting;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>An enum option (value + localized label) for a drop-down.</summary>
public sealed class AccountTypeOption(AccountType value, string label)
{
    /// <summary>The account type.</summary>
    public AccountType Value { get; } = value;
    /// <summary>The localized label.</summary>
    public string Label { get; } = label;
}
