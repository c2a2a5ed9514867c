using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using CytaVex.Company;
using CytaVex.Configuration.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;

/// <summary>
/// The company's contact lists as the editors show them: e-mails, phone numbers and bank
/// accounts, each with one default row, read from and written back to
/// <see cref="CompanyContactData"/>.
/// </summary>
public sealed class CompanyContactEditor
{
    public ContactList Emails { get; } = new();

    public ContactList PhoneNumbers { get; } = new();

    public ContactList BankAccounts { get; } = new();

    public void Load(CompanyContactData data)
    {
        data ??= new CompanyContactData();
        Emails.Load(data.Emails.Select(email => new ContactRow { Email = email }), data.DefaultEmailIndex);
        PhoneNumbers.Load(data.PhoneNumbers.Select(phone => new ContactRow { PhoneNumber = phone }), data.DefaultPhoneNumberIndex);
        BankAccounts.Load(data.BankAccounts.Select(account => new ContactRow
        {
            BankName = account.BankName,
            BankAddress = account.BankAddress,
            AccountName = account.AccountName,
            AccountNumber = account.AccountNumber
        }), data.DefaultBankAccountIndex);
    }

    /// <summary>Rows left blank are not kept; each default index counts only the rows kept.</summary>
    public CompanyContactData ToContactData()
    {
        var emails = Emails.Rows.Where(row => !string.IsNullOrWhiteSpace(row.Email)).ToList();
        var phones = PhoneNumbers.Rows.Where(row => !string.IsNullOrWhiteSpace(row.PhoneNumber)).ToList();
        var accounts = BankAccounts.Rows.Where(row => !string.IsNullOrWhiteSpace(row.BankName) ||
                                                      !string.IsNullOrWhiteSpace(row.AccountNumber)).ToList();
        return new CompanyContactData
        {
            Emails = emails.Select(row => row.Email.Trim()).ToList(),
            DefaultEmailIndex = ContactList.DefaultIndexOf(emails),
            PhoneNumbers = phones.Select(row => row.PhoneNumber.Trim()).ToList(),
            DefaultPhoneNumberIndex = ContactList.DefaultIndexOf(phones),
            BankAccounts = accounts.Select(row => new BankAccountDto
            {
                BankName = row.BankName,
                BankAddress = row.BankAddress,
                AccountName = row.AccountName,
                AccountNumber = row.AccountNumber
            }).ToList(),
            DefaultBankAccountIndex = ContactList.DefaultIndexOf(accounts)
        };
    }
}

/// <summary>One list of the contact editor: its rows, and adding or deleting one.</summary>
public sealed class ContactList : ReactiveObject
{
    public ContactList()
    {
        AddCommand = ReactiveCommand.Create(() => Rows.Add(new ContactRow { IsDefault = Rows.Count == 0 }));
        DeleteCommand = ReactiveCommand.Create<ContactRow>(Delete);
    }

    public ObservableCollection<ContactRow> Rows { get; } = [];

    public ReactiveCommand<Unit, Unit> AddCommand { get; }

    public ReactiveCommand<ContactRow, Unit> DeleteCommand { get; }

    public void Load(IEnumerable<ContactRow> rows, int defaultIndex)
    {
        Rows.Clear();
        foreach (var row in rows)
            Rows.Add(row);
        if (Rows.Count > 0)
            Rows[defaultIndex >= 0 && defaultIndex < Rows.Count ? defaultIndex : 0].IsDefault = true;
    }

    /// <summary>Deleting the default row hands the default to the first row left.</summary>
    private void Delete(ContactRow row)
    {
        if (row is null || !Rows.Remove(row)) return;
        if (row.IsDefault && Rows.Count > 0)
            Rows[0].IsDefault = true;
    }

    internal static int DefaultIndexOf(IList<ContactRow> rows)
    {
        for (var i = 0; i < rows.Count; i++)
            if (rows[i].IsDefault)
                return i;
        return 0;
    }
}

/// <summary>An e-mail, a phone number or a bank account row; the list it sits in says which.</summary>
public sealed class ContactRow : ReactiveObject
{
    [Reactive] public bool IsDefault { get; set; }
    [Reactive] public string Email { get; set; }
    [Reactive] public string PhoneNumber { get; set; }
    [Reactive] public string BankName { get; set; }
    [Reactive] public string BankAddress { get; set; }
    [Reactive] public string AccountName { get; set; }
    [Reactive] public string AccountNumber { get; set; }
}
