/*
 * Wraps an Account for selection lists, exposing its Id and a label made of its code and name
 * joined by a space.
 */
using CytaVex.Accounting;

namespace CytaVex.Modules.Cashier.ViewModels;

public sealed class AccountOption
{
    public AccountOption(Account account)
    {
        Account = account;
    }

    public Account Account { get; }

    public Guid Id => Account.Id;

    public string Label => Account.Code + " " + Account.Name;
}
