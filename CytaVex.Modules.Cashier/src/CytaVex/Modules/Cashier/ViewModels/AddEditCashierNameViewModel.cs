/*
 * Drives a dialog form that creates or renames a cashier name through ICashierNameAppService.
 * Setting CashierName copies its name into the editable Name, and SaveCommand runs Save, which
 * calls UpdateAsync in edit mode and CreateAsync otherwise. Two validation rules on Name turn the
 * IsNameAlreadyExist and IsUnknownError flags into error messages. After a successful save, or
 * through CloseCommand, the owning AddCashierViewModel is asked to close the view and the flags
 * are cleared.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Cashiers;
using CytaVex.Exceptions;
using CytaVex.Modules.Cashier.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.States;

namespace CytaVex.Modules.Cashier.ViewModels;

public class AddEditCashierNameViewModel : ReactiveValidationObject
{
    #region Members

    private readonly ICashierNameAppService _cashierNameAppService;
    private readonly AddCashierViewModel _vm;
    /// <summary>
    /// Save sets this true just before asking the owner to close the view and sets it false right
    /// afterwards, so it reads true only during that close call.
    /// </summary>
    public bool IsSaved;

    #endregion

    #region Properties

    [Reactive] public bool IsEdit { get; set; }

    [Reactive] public CashierNameModel CashierName { get; set; }

    [Reactive] public string Name { get; set; }

    [Reactive] public bool IsNameAlreadyExist { get; set; }

    [Reactive] public bool IsUnknownError { get; set; }

    #endregion

    #region Constructors

    public AddEditCashierNameViewModel(ICashierNameAppService cashierNameAppService, AddCashierViewModel vm,
        bool isEdit = false)
    {
        _cashierNameAppService = cashierNameAppService;
        _vm = vm;
        IsEdit = isEdit;

        //Anytime the CashierName model changes, copy its name into the form
        _ = this.WhenAnyValue(x => x.CashierName)
            .Subscribe(_ =>
            {
                if (CashierName == null)
                    return;

                Name = CashierName.Name;
            });

        // Validate Name
        this.ValidationRule(x => x.Name,
            this.WhenAnyValue(x => x.IsNameAlreadyExist,
                isIncorrect => !isIncorrect),
            "The cashierName name already exists.");

        // Validate Name
        this.ValidationRule(x => x.Name,
            this.WhenAnyValue(x => x.IsUnknownError,
                isIncorrect => !isIncorrect),
            "Unknown error occurred. Try again.");
    }

    #endregion

    #region Commands

    public void CloseCommand()
    {
        _vm?.CloseAddEditCashierNamesView();
        IsNameAlreadyExist = false;
        IsUnknownError = false;
        IsSaved = false;
    }

    /// <summary>
    /// The expression body builds a new command on every read of the property.
    /// </summary>
    public ReactiveCommand<Unit, Unit> SaveCommand =>
        ReactiveCommand.CreateFromTask(async () => { await Save(); });

    #endregion

    #region Methods

    private async Task Save(bool tryOneMore = true)
    {
        // A blank or whitespace-only name is ignored silently: no flag is set and the service is
        // not called.
        if (string.IsNullOrEmpty(Name) || string.IsNullOrWhiteSpace(Name))
            return;

        // Clearing both flags before the call drops validation errors left over from the previous
        // attempt.
        IsNameAlreadyExist = false;
        IsUnknownError = false;

        try
        {
            // Edit mode needs CashierName to be set, because its Dto supplies the Id and its Name
            // supplies the old name.
            if (IsEdit)
                await _cashierNameAppService.UpdateAsync(CashierName.Dto.Id, CashierName.Name, Name);
            else
                await _cashierNameAppService.CreateAsync(Name);
        }
        catch (AlreadyExistsException)
        {
            IsNameAlreadyExist = true;
            return;
        }
        catch (Exception)
        {
            // Any other failure gets exactly one retry. The recursive call passes false, so if it
            // also fails, IsUnknownError is set and no further retry happens.
            if (tryOneMore)
                await Save(false);
            else
                IsUnknownError = true;

            return;
        }

        // The model's name changes only after the service call succeeds, so it keeps its old name
        // on any failure. CashierName must be non-null here in create mode as well.
        CashierName.Name = Name;
        IsSaved = true;
        _vm?.CloseAddEditCashierNamesView();
        IsNameAlreadyExist = false;
        IsUnknownError = false;
        IsSaved = false;
    }

    #endregion
}
