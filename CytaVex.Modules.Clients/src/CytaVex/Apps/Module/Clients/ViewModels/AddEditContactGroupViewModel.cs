/*
 * Drives a dialog that creates or renames a contact group through IGroupAppService. Assigning
 * ContactGroup pre-fills the editable Name. SaveCommand runs Save, which calls UpdateAsync when
 * IsEdit is set and CreateAsync otherwise, and reports failures through two flags that validation
 * rules show as errors on Name. After a successful save, or through CloseCommand, the dialog is
 * closed via the owning AddClientViewModel and the flags are reset.
 */
using System.Reactive;
using CytaVex.Apps.Module.Clients.Models;
using CytaVex.Clients;
using CytaVex.Exceptions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using System.Threading.Tasks;
using System;

namespace CytaVex.Apps.Module.Clients.ViewModels
{
    public class AddEditContactGroupViewModel : ReactiveValidationObject
    {
        private readonly IGroupAppService _groupAppService;
        private readonly AddClientViewModel _vm;

        public bool IsSaved;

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

        public AddEditContactGroupViewModel(IGroupAppService groupAppService, AddClientViewModel vm, bool isEdit = false)
        {
            _groupAppService = groupAppService;
            _vm = vm;
            IsEdit = isEdit;

            // Loading a group into the dialog copies its name into Name; setting ContactGroup back
            // to null leaves the current Name unchanged.
            this.WhenAnyValue(x => x.ContactGroup).Subscribe(_ =>
            {
                if (ContactGroup == null) return;
                Name = ContactGroup.Name;
            });

            // Each rule marks Name invalid while its flag is true. The messages therefore appear
            // only after Save sets a flag, and they disappear when the next attempt clears both
            // flags at its start.
            this.ValidationRule(x => x.Name, this.WhenAnyValue(x => x.IsNameAlreadyExist, (isIncorrect) => !isIncorrect), "The group name already exists.");
            this.ValidationRule(x => x.Name, this.WhenAnyValue(x => x.IsUnknownError, (isIncorrect) => !isIncorrect), "Unknown error occurred. Try  again.");
        }

        public void CloseCommand()
        {
            _vm?.CloseAddEditContactGroupView();
            IsNameAlreadyExist = false;
            IsUnknownError = false;
            IsSaved = false;
        }

        public ReactiveCommand<Unit, Unit> SaveCommand => ReactiveCommand.CreateFromTask(async () =>
        {
            await Save();
        });

        private async Task Save(bool tryOneMore = true)
        {
            if (string.IsNullOrEmpty(Name) || string.IsNullOrWhiteSpace(Name)) return;

            IsNameAlreadyExist = false;
            IsUnknownError = false;

            try
            {
                // Update passes ContactGroup.Name, which still holds the old name, together with
                // the new Name. The model is renamed only after the service call returns without
                // throwing.
                if (IsEdit)
                    await _groupAppService.UpdateAsync(ContactGroup.Dto.Id, ContactGroup.Name, Name);
                else
                    await _groupAppService.CreateAsync(Name);
            }
            catch(AlreadyExistsException)
            {
                IsNameAlreadyExist = true;
                return;
            }
            catch(Exception)
            {
                if (tryOneMore)
                    await Save(false);
                else
                    IsUnknownError = true;

                return;
            }

            ContactGroup.Name = Name;
            IsSaved = true;

            _vm?.CloseAddEditContactGroupView();
            IsNameAlreadyExist = false;
            IsUnknownError = false;
            IsSaved = false;
        }
    }
}
