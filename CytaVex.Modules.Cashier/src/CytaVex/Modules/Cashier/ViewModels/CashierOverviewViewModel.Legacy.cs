/*
 * Wraps a single GetCashierDto, supplied at construction and replaceable through its settable
 * property.
 */
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Cashiers.Dtos;

namespace cytaVex.Modules.Cashier.ViewModels;

public class CashierOverviewViewModel : ViewModelBase
{
    public CashierOverviewViewModel(GetCashierDto cashierDto)
    {
        CashierDto = cashierDto;
    }

    public GetCashierDto CashierDto { get; set; }
}
