/*
 * Backs a dialog that creates a contact group or renames an existing one, working for an
 * AddClientViewModel that it asks to close the dialog. Assigning ContactGroup seeds the editable
 * Name, and SaveCommand runs Save, which calls the group application service and maps its failures
 * onto two flags. Each flag drives a validation rule on Name, so errors appear against the name
 * field. CloseCommand and a successful save both close the dialog and reset the flags, so a reused
 * instance shows no stale error.
 */
namespace cytaVex.apps.Module.Clients.ViewModels;

using System;
using System.Threading.Tasks;
using System.Reactive;
using cytaVex.apps.MVVM.Services.Application;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.Extensions;
using cytaVex.Exceptions;
using cytaVex.apps.Module.Clients.Models;

public class AddEditContactGroupViewModel : ReactiveValidationObject
{
    private readonly AddClientViewModel? _vm;
    
    public AddEditContactGroupViewModel(AddClientViewModel vm, bool isEdit = false)
    {
        _vm = vm;
        IsEdit = isEdit;
        
        // A null ContactGroup is ignored, so Name keeps whatever it last held.
        this.WhenAnyValue(x => x.ContactGroup).Subscribe(_ =>
        {
            if (ContactGroup is null)
            {
                return;
            }

            Name = ContactGroup.Name;
        });

        // Each rule marks Name invalid while its flag is true. Save clears both flags before
        // calling the service, which removes the messages.
        this.ValidationRule(x => x.Name,
            this.WhenAnyValue(x => x.IsNameAlreadyExist,
                (isIncorrect) => !isIncorrect),
            "The group name already exists.");

        this.ValidationRule(x => x.Name,
            this.WhenAnyValue(x => x.IsUnknownError,
                (isIncorrect) => !isIncorrect),
            "Unknown error occurred. Try  again.");
    }
    
    [Reactive]
    public bool IsEdit { get; set; }

    [Reactive]
    public ContactGroupModel? ContactGroup { get; set; }

    [Reactive] 
    public string? Name { get; set; }

    [Reactive]
    public bool IsNameAlreadyExist { get; set; }
    
    [Reactive]
    public bool IsUnknownError { get; set; }
    
    /// <summary>
    /// A plain field, not reactive. After a successful save it is true only while the owner's close
    /// method runs, and it is reset right after.
    /// </summary>
    public bool IsSaved;

    public void CloseCommand()
    {
        _vm?.CloseAddEditContactGroupView();

        IsNameAlreadyExist = false;
        IsUnknownError = false;
        IsSaved = false;
    }

    public ReactiveCommand<Unit, Unit> SaveCommand 
        => ReactiveCommand.CreateFromTask(async () =>
    {
        await Save();
    });

    /// <summary>
    /// A failure other than a duplicate name is retried once. The first call passes true and the
    /// nested call passes false, so a second failure sets IsUnknownError instead of recursing
    /// again.
    /// </summary>
    private async Task Save(bool tryOneMore = true)
    {
        if (string.IsNullOrEmpty(Name) || string.IsNullOrWhiteSpace(Name))
        {
            return;
        }

        IsNameAlreadyExist = false;
        IsUnknownError = false;

        try
        {
            if (IsEdit)
            {
                await ApplicationServiceProvider.GroupAppService
                    .UpdateAsync(ContactGroup.Dto.Id, ContactGroup.Name, Name);
            }
            else
            {
                await ApplicationServiceProvider.GroupAppService
                    .CreateAsync(Name);
            }
        }
        catch (AlreadyExistsException e)
        {
            IsNameAlreadyExist = true;
            return;
        }
        catch (Exception e)
        {
            if (tryOneMore)
            {
                await Save(false);
            }
            else
            {
                IsUnknownError = true;
            }

            return;
        }
        
        // Reached only when the service call returned normally. ContactGroup must be non-null in
        // both modes, because this line writes to it.
        ContactGroup.Name = Name;
        IsSaved = true;

        _vm?.CloseAddEditContactGroupView();

        IsNameAlreadyExist = false;
        IsUnknownError = false;
        IsSaved = false;
    }
}
