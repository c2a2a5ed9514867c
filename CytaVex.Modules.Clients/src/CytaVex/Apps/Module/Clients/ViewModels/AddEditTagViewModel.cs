/*
 * Drives a dialog that creates or edits a tag's name and colour through ITagAppService. Assigning
 * Tag fills Name and SelectedTagColor. Save sends both values to UpdateAsync or CreateAsync,
 * depending on IsEdit. Duplicate-name and other failures are shown as validation errors on Name,
 * and a general failure is retried once. On success, the tag model gets the new name and a brush
 * of the chosen colour, and the AddClientViewModel closes the dialog.
 */
using Avalonia.Media;
using CytaVex.Apps.Module.Clients.Models;
using CytaVex.Clients;
using CytaVex.Exceptions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using System.Reactive;
using System.Threading.Tasks;
using System;

namespace CytaVex.Apps.Module.Clients.ViewModels
{
    public class AddEditTagViewModel : ReactiveValidationObject
    {
        private readonly ITagAppService _tagAppService;
        private readonly AddClientViewModel _vm;

        public bool IsSaved;

        [Reactive]
        public bool IsEdit { get; set; }
        [Reactive]
        public TagModel? Tag { get; set; }
        [Reactive]
        public string? Name { get; set; }
        [Reactive]
        public Color? SelectedTagColor { get; set; }
        [Reactive]
        public bool IsNameAlreadyExist { get; set; }
        [Reactive]
        public bool IsUnknownError { get; set; }

        public AddEditTagViewModel(ITagAppService tagAppService, AddClientViewModel vm, bool isEdit = false)
        {
            _tagAppService = tagAppService;
            _vm = vm;
            IsEdit = isEdit;

            this.WhenAnyValue(x => x.Tag).Subscribe(_ =>
            {
                if (Tag == null) return;

                Name = Tag.Name;
                // The colour is copied only when the tag has a brush. Otherwise SelectedTagColor
                // is set to null rather than kept from before.
                SelectedTagColor = Tag.Color?.Color;
            });

            // Both rules attach to Name, so a duplicate name and an unknown failure are reported
            // against the name field while their flags are true.
            this.ValidationRule(x => x.Name, this.WhenAnyValue(x => x.IsNameAlreadyExist, (isIncorrect) => !isIncorrect), "The tag name already exists.");
            this.ValidationRule(x => x.Name, this.WhenAnyValue(x => x.IsUnknownError, (isIncorrect) => !isIncorrect), "Unknown error occurred. Try again.");
        }

        public void CloseCommand()
        {
            _vm?.CloseAddEditTagView();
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
                // The colour is sent as the text from its ToString call. The edit path passes
                // Tag.Name as the old name because the model is renamed only after success.
                if (IsEdit)
                    await _tagAppService.UpdateAsync(Tag.Dto.Id, Tag.Name, Name, SelectedTagColor.ToString());
                else
                    await _tagAppService.CreateAsync(Name, SelectedTagColor.ToString());
            }
            catch (AlreadyExistsException)
            {
                IsNameAlreadyExist = true;
                return;
            }
            catch (Exception)
            {
                // One retry for non-duplicate failures. Only the second failure sets
                // IsUnknownError, and the post-save steps run inside the retry if it succeeds.
                if (tryOneMore)
                    await Save(false);
                else
                    IsUnknownError = true;

                return;
            }

            Tag.Name = Name;
            // The model stores the colour as a new SolidColorBrush built from the selected value,
            // which matches the way the constructor reads it back through Tag.Color.Color.
            Tag.Color = new SolidColorBrush(SelectedTagColor.Value);
            IsSaved = true;

            _vm?.CloseAddEditTagView();
            IsNameAlreadyExist = false;
            IsUnknownError = false;
            IsSaved = false;
        }
    }
}
