/*
 * Drives a sliding form that creates a generic project or edits the one carried by a
 * GenericProjectEditorContext. The constructor copies an existing project's fields into bindable
 * properties. ConfirmCommand sends them back through IGenericProjectAppService.SaveAsync, keeps
 * the returned project in Saved and closes the panel with this instance as its result.
 * CloseCommand closes it with null instead. Save failures stay on the form as a localized
 * ErrorMessage.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.GenericProjects;
using System.ComponentModel;
namespace CytaVex.Modules.Projects.ViewModels
{
    /// <summary>
    /// Handles Add and Edit for a generic project.
    /// </summary>
    public class AddEditGenericProjectViewModel : ViewModelBase
    {
        private readonly IGenericProjectAppService _projects;
        private readonly GenericProjectEditorContext _context;

        public AddEditGenericProjectViewModel(IGenericProjectAppService projects, GenericProjectEditorContext context)
        {
            _projects = projects;
            _context = context;

            var edit = context.Edit;
            // A null Edit leaves every field at its initializer, so the form opens empty in create
            // mode. Null Address and Description become empty strings, so the bound text boxes
            // never hold null.
            if (edit != null)
            {
                Name = edit.Name;
                Address = edit.Address ?? string.Empty;
                Description = edit.Description ?? string.Empty;
                Status = edit.Status;
                StartDate = edit.StartDate;
                EndDate = edit.EndDate;
            }

            ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync);
            // Closes with a null result, unlike ConfirmAsync, which passes this instance.
            CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditGenericProjectViewModel>(null));
        }

        /// <summary>Whether this instance edits an existing project.</summary>
        public bool IsEdit => _context.Edit != null;

        /// <summary>Localized dialog title.</summary>
        public string Title => LanguageLocalizer.Instance[IsEdit ? "GenericProjectEdit" : "GenericProjectNew"];

        /// <summary>
        /// Distinct drops repeated values, so enum members that share one numeric value appear only
        /// once in the list.
        /// </summary>
        public IEnumerable<GenericProjectStatus> Statuses { get; } = Enum.GetValues<GenericProjectStatus>().Distinct();

        /// <summary>Projet enregistré une fois confirmé, sinon <see langword="null"/>.</summary>
        public GenericProjectDto? Saved { get; private set; }

        public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        private async Task ConfirmAsync()
        {
            try
            {
                ErrorMessage = string.Empty;

                // For a new project Id falls back to its default value and RowVersion stays null.
                // In edit mode both come from the loaded project.
                var dto = await _projects.SaveAsync(new SaveGenericProjectDto
                {
                    Id = _context.Edit?.Id ?? default,
                    RowVersion = _context.Edit?.RowVersion,
                    Name = Name,
                    Address = Address,
                    Description = Description,
                    Status = Status,
                    StartDate = StartDate,
                    EndDate = EndDate,
                });

                Saved = dto;
                SlidingContentService.Instance.CloseSlidingContent<AddEditGenericProjectViewModel>(this);
            }
            catch (Exception ex)
            {
                // The exception message is used as a localization key rather than shown as it is.
                ErrorMessage = LanguageLocalizer.Instance[ex.Message];
                // HasError is computed from ErrorMessage and is not marked Reactive, so the view
                // learns of its change only through this explicit notification.
                this.RaisePropertyChanged(nameof(HasError));
            }
        }

        #region Generator ReactiveUI pour les propriétés référencées dans le XAML

        [Reactive] public string Name { get; set; } = string.Empty;
        [Reactive] public string Address { get; set; } = string.Empty;
        [Reactive] public string Description { get; set; } = string.Empty;
        [Reactive] public GenericProjectStatus Status { get; set; }
        [Reactive] public DateTime? StartDate { get; set; }
        [Reactive] public DateTime? EndDate { get; set; }
        [Reactive] public string ErrorMessage { get; set; } = string.Empty;

        #endregion

        public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);
    }
}
