/*
 * Drives a dialog that creates a cashier name or renames an existing one through the cashier-name
 * application service. Assigning CashierName copies its Name into the editable Name. Two
 * validation rules mark Name invalid while IsNameAlreadyExist or IsUnknownError is set. On success
 * Save tells the owning AddCashierViewModel to close the view and resets the flags for the next
 * use.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.Modules.Cashier.Models;
using cytaVex.Exceptions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;

namespace cytaVex.Modules.Cashier.ViewModels;

public class AddEditCashierNameViewModel : ReactiveValidationObject
{
    private readonly AddCashierViewModel _vm;
    /// <summary>
    /// Set true just before the success close call in Save and back to false right after it, so it
    /// is true only while CloseAddEditCashierNamesView runs from a successful save.
    /// </summary>
    public bool IsSaved;

    public AddEditCashierNameViewModel(AddCashierViewModel vm, bool isEdit = false)
    {
        _vm = vm;
        IsEdit = isEdit;

        this.WhenAnyValue(x => x.CashierName)
            .Subscribe(_ =>
            {
                if (CashierName == null) return;
                Name = CashierName.Name;
            });
        
        this.ValidationRule(
            x => x.Name,
            this.WhenAnyValue(x => x.IsNameAlreadyExist, isIncorrect => !isIncorrect),
            "The cashierName name already exists.");
        
        this.ValidationRule(
            x => x.Name,
            this.WhenAnyValue(x => x.IsUnknownError, isIncorrect => !isIncorrect),
            "Unknown error occurred. Try again.");
    }
    
    [Reactive] public bool IsEdit { get; set; }

    [Reactive] public CashierNameModel? CashierName { get; set; }

    [Reactive] public string Name { get; set; }
    
    [Reactive] public bool IsNameAlreadyExist { get; set; } = false;
    
    [Reactive] public bool IsUnknownError { get; set; } = false;

    public void CloseCommand()
    {
        _vm?.CloseAddEditCashierNamesView();
        IsNameAlreadyExist = false;
        IsUnknownError = false;
        IsSaved = false;
    }

    public ReactiveCommand<Unit, Unit> SaveCommand => ReactiveUI.ReactiveCommand.CreateFromTask(
        async () => { await Save(); });

    private async Task Save(bool tryOneMore = true)
    {
        // Blank or whitespace-only names return without calling the service or changing the error
        // flags.
        if (string.IsNullOrEmpty(Name) || string.IsNullOrWhiteSpace(Name)) return;

        IsNameAlreadyExist = false;
        IsUnknownError = false;

        try
        {
            if (IsEdit)
                await ApplicationServiceProvider.CashierNameAppService.UpdateAsync(CashierName!.Dto.Id, CashierName.Name, Name);
            else
                await ApplicationServiceProvider.CashierNameAppService.CreateAsync(Name);
        }
        catch (AlreadyExistsException)
        {
            IsNameAlreadyExist = true;
            return;
        }
        catch (Exception e)
        {
            // Any other failure is retried once: the first call passes tryOneMore true and retries
            // with false, so a second failure sets IsUnknownError instead of recursing again.
            if (tryOneMore)
                await Save(false);

            else
                IsUnknownError = true;
            
            return;
        }

        CashierName.Name = Name;

        IsSaved = true;
        _vm?.CloseAddEditCashierNamesView();
        IsNameAlreadyExist = false;
        IsUnknownError = false;
        IsSaved = false;
    }
}
