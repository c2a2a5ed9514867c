/*
 * Read-only display row for one co-buyer of a unit, which turns the balance DTO's numbers into
 * text.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Projects;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;

public sealed class CoBuyerBalanceRow
{
    private readonly UnitBuyerBalanceDto _dto;

    public CoBuyerBalanceRow(UnitBuyerBalanceDto dto)
    {
        _dto = dto;
    }

    public string Name => _dto.ClientName;

    /// <summary>
    /// The "0.##" format keeps at most two decimals and drops trailing zeros: 33.333 gives "33.33
    /// %", 50 gives "50 %".
    /// </summary>
    public string ShareText => _dto.SharePercent.ToString("0.##") + " %";

    public string ShareAmountText => Money.Format(_dto.ShareAmount);

    public string PaidText => Money.Format(_dto.Paid);

    public string RemainingText => Money.Format(_dto.Remaining);

    public bool IsPrimary => _dto.IsPrimary;
}
