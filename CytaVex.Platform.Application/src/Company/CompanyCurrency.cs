using CytaVex.Configuration.Dto;

namespace CytaVex.Company;

public static class CompanyCurrency
{
    /// <summary>
    /// Frappe <see cref="CurrencyFormat.Current"/> avec la devise du bailleur.
    /// </summary>
    /// <remarks>
    /// Ne fait rien si la société est absente.
    /// </remarks>
    public static void Adopt(this CompanyDto? company)
    {
        if (company is null) return;
        // The format is shared, so every document formatted after this call uses it.
        CurrencyFormat.Use(company.CurrencySymbol, company.CurrencySymbolFirst, company.CurrencyDecimals);
    }
}
