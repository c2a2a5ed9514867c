/*
 * Chooses the panel for a loan: a disbursed loan opens in the detail view, identified only by its
 * id. Any other loan, or a null one, opens in the editor with that loan, or null, passed in its
 * context.
 */
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Modules.Accounting.ViewModels.Treasury;
using CytaVex.Treasury;

namespace CytaVex.Modules.Accounting;

/// <summary>La porte d'ouverture d'un prêt : un prêt débloqué s'ouvre en lecture seule ;
/// les autres s'éditent.</summary>
public static class LoanOpen
{
    public static async Task<object?> OpenAsync(LoanDto? loan)
    {
        // A null loan skips this branch, so the editor receives null in its LoanEditorContext.
        if (loan is not null && loan.IsDisbursed)
        {
            var detail = (LoanDetailViewModel)ApplicationServiceProvider.CreateInstance(typeof(LoanDetailViewModel), new object[] { new LoanDetailContext(loan.Id) });
            return await SlidingContentService.Instance.OpenSlidingContentAsync<LoanDetailViewModel>(detail);
        }

        var editor = (AddEditLoanViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditLoanViewModel), new object[] { new LoanEditorContext(loan) });
        return await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditLoanViewModel>(editor);
    }
}
