/*
 * Drives a dialog that creates or renames a profession through IProfessionAppService. It uses the
 * same flow as the contact-group dialog: Profession pre-fills Name, Save picks update or create
 * from IsEdit, errors surface as validation on Name, and the AddClientViewModel closes the dialog.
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
    public class AddEditProfessionViewModel : ReactiveValidationObject
    {
        private readonly IProfessionAppService _professionAppService;
        private readonly AddClientViewModel _vm;

        /// <summary>
        /// This is a plain field, not a reactive property. Save sets it to true only around the
        /// close call and clears it straight afterwards.
        /// </summary>
        public bool IsSaved;

        [Reactive]
        public bool IsEdit { get; set; }
        [Reactive]
        public ProfessionModel? Profession { get; set; }
        [Reactive]
        public string? Name { get; set; }
        [Reactive]
        public bool IsNameAlreadyExist { get; set; }
        [Reactive]
        public bool IsUnknownError { get; set; }

        public AddEditProfessionViewModel(IProfessionAppService professionAppService, AddClientViewModel vm, bool isEdit = false)
        {
            _professionAppService = professionAppService;
            _vm = vm;
            IsEdit = isEdit;

            this.WhenAnyValue(x => x.Profession).Subscribe(_ =>
            {
                if (Profession == null) return;
                Name = Profession.Name;
            });

            this.ValidationRule(x => x.Name, this.WhenAnyValue(x => x.IsNameAlreadyExist, (isIncorrect) => !isIncorrect), "The profession name already exists.");
            this.ValidationRule(x => x.Name, this.WhenAnyValue(x => x.IsUnknownError, (isIncorrect) => !isIncorrect), "Unknown error occurred. Try again.");
        }

        public void CloseCommand()
        {
            _vm?.CloseAddEditProfessionsView();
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
            // A null, empty or whitespace-only name ends the save with no service call and no
            // error message.
            if (string.IsNullOrEmpty(Name) || string.IsNullOrWhiteSpace(Name)) return;

            IsNameAlreadyExist = false;
            IsUnknownError = false;

            try
            {
                if (IsEdit)
                    await _professionAppService.UpdateAsync(Profession.Dto.Id, Profession.Name, Name);
                else
                    await _professionAppService.CreateAsync(Name);
            }
            catch (AlreadyExistsException)
            {
                IsNameAlreadyExist = true;
                return;
            }
            catch (Exception)
            {
                // A failure other than a duplicate name gets exactly one retry. Save(false)
                // repeats the whole attempt. If that retry also throws a general exception,
                // IsUnknownError is set. If it throws AlreadyExistsException, the name error is
                // shown instead. The outer call returns either way, so the model update and close
                // happen only inside a successful retry.
                if (tryOneMore)
                    await Save(false);
                else
                    IsUnknownError = true;

                return;
            }

            Profession.Name = Name;
            IsSaved = true;

            // The flags are cleared after closing so that a reopened dialog starts with no errors
            // shown.
            _vm?.CloseAddEditProfessionsView();
            IsNameAlreadyExist = false;
            IsUnknownError = false;
            IsSaved = false;
        }
    }
}
