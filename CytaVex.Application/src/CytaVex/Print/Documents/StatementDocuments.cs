namespace CytaVex.Print.Documents;

/// <summary>Lettre de relance: a formal notice to a client, with the company's legal mentions.</summary>
public sealed class DunningLetter
{
    public string Recipient { get; init; } = string.Empty;
    public string? RecipientAddress { get; init; }
    public string Date { get; init; } = string.Empty;
    public string Subject { get; init; } = string.Empty;
    public string Body { get; init; } = string.Empty;
    public string? Mentions { get; init; }
}

/// <summary>Note de frais: an employee's expenses of one month, to reimburse on their RIB.</summary>
public sealed class ExpenseStatement
{
    public string EmployeeName { get; init; } = string.Empty;
    public string? Number { get; init; }
    public string MonthName { get; init; } = string.Empty;
    public string? Rib { get; init; }
    public IReadOnlyList<ExpenseStatementLine> Lines { get; init; } = Array.Empty<ExpenseStatementLine>();
    public string Total { get; init; } = string.Empty;
}

public sealed record ExpenseStatementLine(string Date, string Category, string Note, string StatusKey, string Amount);

/// <summary>Relevé client: each unit bought, its instalments and payments, and what is still owed.</summary>
public sealed class ClientStatement
{
    public string ClientName { get; init; } = string.Empty;
    public string? Phone { get; init; }
    public string IssuedOn { get; init; } = string.Empty;
    public IReadOnlyList<ClientStatementProperty> Properties { get; init; } = Array.Empty<ClientStatementProperty>();
    public string TotalPrice { get; init; } = string.Empty;
    public string TotalPaid { get; init; } = string.Empty;
    public string Outstanding { get; init; } = string.Empty;
}

public sealed record ClientStatementProperty(
    string KindKey,
    string Name,
    string TotalPrice,
    string Paid,
    string Outstanding,
    IReadOnlyList<ClientStatementLine> Lines);

public sealed record ClientStatementLine(string Date, string LabelKey, string Reference, string Due, string Paid, bool IsOverdue);

/// <summary>Appel de fonds: the instalment a reached construction milestone makes due.</summary>
public sealed class FundCall
{
    public string? ClientName { get; init; }
    public string? UnitName { get; init; }
    public string MilestoneName { get; init; } = string.Empty;
    public string? PhaseName { get; init; }
    public string ReachedOn { get; init; } = string.Empty;
    public string Share { get; init; } = string.Empty;
    public string Amount { get; init; } = string.Empty;
    public int PaymentTermDays { get; init; }
    public string DueOn { get; init; } = string.Empty;
    public IReadOnlyList<ProgressPhoto> Photos { get; init; } = Array.Empty<ProgressPhoto>();
    public string IssuedOn { get; init; } = string.Empty;
}

/// <summary>A site photo printed inline, as a data URI, with its caption.</summary>
public sealed record ProgressPhoto(string Source, string Caption);

/// <summary>Attestation of a project's launch and status.</summary>
public sealed class DecisionAttestation
{
    public string ProjectName { get; init; } = string.Empty;
    public string? Address { get; init; }
    public string StartedOn { get; init; } = string.Empty;
    public string StatusKey { get; init; } = string.Empty;
    public string IssuedOn { get; init; } = string.Empty;
}

/// <summary>La déclaration G50 d'un mois: the company header, the tax collected by rate, the deductible tax and what is payable.</summary>
public sealed class G50Declaration
{
    public string Period { get; init; } = string.Empty;
    public string? CompanyName { get; init; }
    public string? Nif { get; init; }
    public string? Nis { get; init; }
    public string? ArticleImposition { get; init; }
    public string? RegistreCommerce { get; init; }
    public string? Address { get; init; }
    public IReadOnlyList<G50Row> Lines { get; init; } = Array.Empty<G50Row>();
    public string TotalCollected { get; init; } = string.Empty;
    public string Deductible { get; init; } = string.Empty;
    public string PreviousCredit { get; init; } = string.Empty;
    public string Payable { get; init; } = string.Empty;
    public bool IsCredit { get; init; }
}

public sealed record G50Row(string Rate, string TurnoverExclTax, string Tax);
