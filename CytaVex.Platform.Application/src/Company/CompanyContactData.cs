using System.Collections.Generic;
using CytaVex.Configuration.Dto;

namespace CytaVex.Company;

/// <summary>
/// A company's contact lists (phones, e-mails, bank accounts), each with its default entry,
/// stored as JSON in <see cref="Company.ContactDataJson"/>.
/// </summary>
public class CompanyContactData
{
    public List<string> PhoneNumbers { get; set; } = [];
    public int DefaultPhoneNumberIndex { get; set; }
    public List<string> Emails { get; set; } = [];
    public int DefaultEmailIndex { get; set; }
    public List<BankAccountDto> BankAccounts { get; set; } = [];
    public int DefaultBankAccountIndex { get; set; }
}
