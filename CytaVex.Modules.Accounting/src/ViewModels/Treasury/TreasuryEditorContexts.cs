using CytaVex.Treasury;

namespace CytaVex.Modules.Accounting.ViewModels.Treasury;

/// <summary>Opens the bank-account editor; a null Edit means a new account.</summary>
public sealed record BankAccountEditorContext(BankAccountDto? Edit);

/// <summary>Opens the detail page of one loan.</summary>
public sealed record LoanDetailContext(Guid LoanId);

/// <summary>Opens the early-repayment panel of a loan.</summary>
public sealed record RepayLoanEarlyContext(LoanDto Loan);

/// <summary>One choice of what an early repayment reduces, with its label.</summary>
public sealed record RepaymentEffectOption(LoanEarlyRepaymentEffect Effect, string Name);
