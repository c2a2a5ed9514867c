/*
 * Backs the basic-fields page of the project form, reading from and writing to the parent
 * AddEditProjectViewModel. In create mode it sets a default status and country, then loads
 * construction templates in the background. In edit mode it copies the parent's ProjectDto into
 * its properties and loads no templates. A change to the reference price per m² raises
 * ReferencePriceChangedEvent when the parent has auto-fill turned on.
 */
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using CytaVex.Enums;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static CytaVex.Geography.Atlas;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.ViewModels.AddEditProject.Pages
{
    /// <summary>
    /// View model for editing basic project fields.
    /// </summary>
    public class AddEditProjectBasicFieldsViewModel : ViewModelBase
    {
        #region Events

        /// <summary>
        /// Raised with a null sender, only while the parent's IsAutoFillEnabled is true.
        /// </summary>
        public event EventHandler ReferencePriceChangedEvent;

        #endregion

        #region Fields

        private AddEditProjectViewModel _parentVm;

        #endregion

        #region Properties

        /// <summary>
        /// Enum.GetValues lists the values in ascending numeric order, and SelectedStatusIndex is a
        /// position in this sequence.
        /// </summary>
        public static IEnumerable<ProjectStatus> ProjectStatuses => Enum.GetValues<ProjectStatus>();
        [Reactive] public string Name { get; set; }
        [Reactive] public DateOnly? EndDate { get; set; }
        [Reactive] public int SelectedStatusIndex { get; set; }
        [Reactive] public decimal? ReferencePriceByM2 { get; set; }
        [Reactive] public decimal? ReferencePriceByParking { get; set; }
        [Reactive] public string Description { get; set; }
        [Reactive] public string Address { get; set; }
        [Reactive] public string City { get; set; }
        [Reactive] public string Country { get; set; }

        /// <summary>
        /// Starts empty, so HasTemplates is false until a load succeeds.
        /// </summary>
        [Reactive] public List<ConstructionTemplateDto> ConstructionTemplates { get; set; } = new();
        [Reactive] public ConstructionTemplateDto SelectedTemplate { get; set; }

        /// <summary>
        /// Date à partir de laquelle le gabarit sélectionné est appliqué au projet.
        /// </summary>
        [Reactive] public DateTime? ConstructionStart { get; set; } = DateTime.Today;

        /// <summary>
        /// Templates exist — the picker is shown (create mode only).
        /// </summary>
        public bool HasTemplates => ConstructionTemplates.Count > 0;

        /// <summary>Summary of the selected template with its total duration in days.</summary>
        public string TemplateSummary
        {
            get
            {
                var template = SelectedTemplate;
                if (template is null) return string.Empty;

                // Joins the template summary and its total day count, followed by the localized
                // short word for days.
                return $"{template.Summary}  ·  {template.TotalDays} {LanguageLocalizer.Instance["DaysShort"]}";
            }
        }

        public bool HasTemplateSummary => SelectedTemplate is not null;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the AddEditProjectBasicFieldsViewModel class.
        /// </summary>
        public AddEditProjectBasicFieldsViewModel(AddEditProjectViewModel parentVm)
        {
            _parentVm = parentVm;

            // Create mode: first status in the list and the default country's French name.
            if (!_parentVm.IsEditMode)
            {
                SelectedStatusIndex = 0;
                Country = DefaultCountry.NameFr;
            }
            else
                SetValuesForEdit();


            // Not awaited, so the constructor returns before templates arrive; in edit mode the
            // list stays empty and the picker hidden.
            if (!_parentVm.IsEditMode)
                LoadTemplatesAsync();

            // The initial emission at subscription reaches no handler, since none can be attached
            // during construction; only later edits notify listeners.
            this.WhenAnyValue(s => s.ReferencePriceByM2)
                .Subscribe(_ =>
                {
                    if (!_parentVm.IsAutoFillEnabled)
                        return;

                    ReferencePriceChangedEvent?.Invoke(null, EventArgs.Empty);
                });
        }

        private async Task LoadTemplatesAsync()
        {
            try
            {
                // The service is resolved from the application provider at call time.
                var templates = await ApplicationServiceProvider.ResolveService<IConstructionTemplateAppService>().GetAllAsync();

                // Templates are translated in place before the list is published to the view.
                foreach (ConstructionTemplateDto template in templates)
                    Localize(template);

                ConstructionTemplates = templates;

                // HasTemplates, TemplateSummary and HasTemplateSummary are computed properties, so
                // their change notifications are raised by hand.
                this.RaisePropertyChanged(nameof(HasTemplates));
                // This subscription exists only after a successful load; it refreshes the summary
                // whenever the selection changes.
                this.WhenAnyValue(x => x.SelectedTemplate).Subscribe(_ =>
                {
                    this.RaisePropertyChanged(nameof(TemplateSummary));
                    this.RaisePropertyChanged(nameof(HasTemplateSummary));
                });
            }
            catch (Exception)
            {
                // The templates are optional: a missing/unreachable API only
                // means the picker is not offered.
                ConstructionTemplates = new();
            }
        }

        /// <summary>
        /// Translates a system template and its phases into the interface language.
        /// </summary>
        private static void Localize(ConstructionTemplateDto template)
        {
            // User-defined templates keep their names and descriptions as stored.
            if (!template.IsSystem) return;

            // A null key means the name is not a known system template, in which case that text is
            // left as it is.
            string nameKey = SystemConstructionTemplates.TemplateKey(template.Name);
            string descriptionKey = SystemConstructionTemplates.TemplateDescriptionKey(template.Name);

            if (nameKey is not null) template.Name = LanguageLocalizer.Instance[nameKey];
            if (descriptionKey is not null) template.Description = LanguageLocalizer.Instance[descriptionKey];

            foreach (ConstructionTemplatePhaseDto phase in template.Phases)
            {
                string phaseKey = SystemConstructionTemplates.PhaseKey(phase.Name);
                if (phaseKey is not null) phase.Name = LanguageLocalizer.Instance[phaseKey];
            }
        }

        private void SetValuesForEdit()
        {
            Name = _parentVm.ProjectDto.Name;

            // EndDate stays null when the project has no date; the time of day is dropped.
            if (_parentVm.ProjectDto.ProjectDate.HasValue)
                EndDate = DateOnly.FromDateTime(_parentVm.ProjectDto.ProjectDate.Value);

            // The stored status becomes a list position through its numeric value.
            SelectedStatusIndex = (int)_parentVm.ProjectDto.CurrentProjectStatus;
            ReferencePriceByM2 = _parentVm.ProjectDto.ReferencePriceByM2;
            ReferencePriceByParking = _parentVm.ProjectDto.ReferencePriceByParking;
            Description = _parentVm.ProjectDto.Description;
            Address = _parentVm.ProjectDto.Address;
            City = _parentVm.ProjectDto.City;
            Country = _parentVm.ProjectDto.Country;
        }

        #endregion
    }
}
