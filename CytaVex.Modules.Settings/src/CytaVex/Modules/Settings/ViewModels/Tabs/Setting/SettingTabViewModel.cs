/*
 * Manages a settings tab with three lists of apartment setting rows (facade, type and mode), each
 * owned by an ApartmentSettingKind built in the constructor. Loading refreshes every kind in turn
 * and then raises change notifications for the three list properties. The add, edit and delete
 * commands open a dialog and, once input or confirmation arrives, pass the write to RunAsync.
 * RunAsync shows busy state, performs the write, refreshes only the affected kind, records an
 * audit entry through the user service and reports failures through ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Enums;
using CytaVex.Modules.Settings.Editors;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes;
using CytaVex.Users;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Setting
{
    public class SettingTabViewModel : LazyLoadedViewModelBase
    {
        #region PRIVATE_FIELD

        /// <summary>
        /// Built once in the constructor and never replaced. Its order decides which kind each tab
        /// index selects, and every EnumAppartmentSetting looked up through Kind must appear in it.
        /// </summary>
        private readonly IReadOnlyList<ApartmentSettingKind> _kinds;
        /// <summary>
        /// Used only by RunAsync to record an audit entry after a write.
        /// </summary>
        private readonly IUserAppService _userAppService;

        #endregion
        #region CTOR

        public SettingTabViewModel(IApartmentFacadeAppService apartmentFacadeAppService,
            IModeAppService modeAppService,
            IApartmentTypeAppService apartmentTypeAppService,
            IUserAppService userAppService)
        {
            // Starting empty keeps HasError false until a write fails.
            ErrorMessage = string.Empty;
            _userAppService = userAppService;
            _kinds = ApartmentSettingKind.All(
                apartmentFacadeAppService, modeAppService, apartmentTypeAppService);

            ShowSettingDeleteDialog =
                new Interaction<ConfirmationViewModel, ConfirmationViewModel>();
            DeleteSettingCommand =
                ReactiveCommand.CreateFromTask<GetAppartmentSettingShortDto>(DeleteAsync);
            AddUnitCommand = ReactiveCommand.CreateFromTask(AddAsync);
            EditUnitCommand = ReactiveCommand.CreateFromTask<GetAppartmentSettingShortDto>(EditAsync);

            BeginLoading();
        }
        #endregion
        #region APPLICATION_ENTRY_POINT

        /// <summary>
        /// First load and ReloadAsync both refresh every kind, and exceptions from RefreshAllAsync
        /// are not caught here.
        /// </summary>
        protected override Task OnLoadAsync() => RefreshAllAsync();

        public Task ReloadAsync() => RefreshAllAsync();

        #endregion
        #region PROPERTIES

        public ObservableCollection<GetAppartmentSettingShortDto> FacadeSettingList =>
            Kind(EnumAppartmentSetting.Facid).Rows;

        public ObservableCollection<GetAppartmentSettingShortDto> TypeSettingList =>
            Kind(EnumAppartmentSetting.Type).Rows;

        public ObservableCollection<GetAppartmentSettingShortDto> ModeSettingList =>
            Kind(EnumAppartmentSetting.Mode).Rows;

        [Reactive]
        public int SelectedTabIndex { get; set; }

        [Reactive]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Computed from ErrorMessage with no notification of its own, so Report raises its change
        /// by hand.
        /// </summary>
        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        #endregion
        #region COMMANDS

        public Interaction<ConfirmationViewModel, ConfirmationViewModel> ShowSettingDeleteDialog { get; }
        public ReactiveCommand<GetAppartmentSettingShortDto, Unit> DeleteSettingCommand { get; }
        public ReactiveCommand<Unit, Unit> AddUnitCommand { get; }
        public ReactiveCommand<GetAppartmentSettingShortDto, Unit> EditUnitCommand { get; }

        #endregion

        #region PRIVATE_IMPLEMENTATION

        /// <summary>
        /// First throws InvalidOperationException when no kind has the given type, so a row with an
        /// unknown Type fails edit or delete before any dialog opens.
        /// </summary>
        private ApartmentSettingKind Kind(EnumAppartmentSetting type) =>
            _kinds.First(kind => kind.Type == type);

        /// <summary>
        /// Uses the tab index directly as an index into _kinds, so tab 1 selects the second kind. A
        /// negative or too large index, such as -1, gives null and makes AddAsync do nothing.
        /// </summary>
        private ApartmentSettingKind SelectedKind =>
            SelectedTabIndex >= 0 && SelectedTabIndex < _kinds.Count ? _kinds[SelectedTabIndex] : null;

        private async Task RefreshAllAsync()
        {
            // Kinds refresh one after another. If one throws, the remaining kinds and the list
            // notifications are skipped.
            foreach (var kind in _kinds)
            {
                await kind.RefreshAsync();
            }

            RaiseLists();
        }

        /// <summary>
        /// The three list properties have no backing field, so bindings only re-read them through
        /// these notifications.
        /// </summary>
        private void RaiseLists()
        {
            this.RaisePropertyChanged(nameof(FacadeSettingList));
            this.RaisePropertyChanged(nameof(TypeSettingList));
            this.RaisePropertyChanged(nameof(ModeSettingList));
        }

        private void Report(string message)
        {
            ErrorMessage = message;
            this.RaisePropertyChanged(nameof(HasError));
        }

        #endregion
        #region COMMAND_IMPLEMENTATION

        private async Task AddAsync()
        {
            var kind = SelectedKind;
            if (kind == null)
            {
                return;
            }

            // A null result from the sliding dialog means nothing was entered, and nothing is
            // saved.
            var entered = await AskAsync(kind.AddTitleKey, null);
            if (entered == null)
            {
                return;
            }

            // The row's Type comes from the selected tab's kind, not from the dialog, and the
            // creation time is local time.
            await RunAsync(kind, () => kind.SaveAsync(new GetAppartmentSettingShortDto
            {
                Type = kind.Type,
                Name = entered.Name,
                Description = entered.Description,
                CreationTime = DateTime.Now
            }), $"Create {kind.Type}");
        }

        private async Task EditAsync(GetAppartmentSettingShortDto row)
        {
            if (row == null)
            {
                return;
            }

            // The kind comes from the row's own Type, not from the selected tab.
            var kind = Kind(row.Type);
            var entered = await AskAsync(kind.EditTitleKey, row);
            if (entered == null)
            {
                return;
            }

            // The row is changed in place before saving, so if the save fails it keeps the entered
            // values.
            row.Name = entered.Name;
            row.Description = entered.Description;
            await RunAsync(kind, () => kind.SaveAsync(row), $"Edit {kind.Type}");
        }

        private async Task DeleteAsync(GetAppartmentSettingShortDto row)
        {
            // Rows without an Id are ignored. The id is read here, before the dialog opens, and
            // the delete callback uses that value.
            if (row?.Id == null)
            {
                return;
            }

            var kind = Kind(row.Type);
            var id = row.Id.Value;
            // The delete runs inside the callback handed to the confirmation dialog, through the
            // same RunAsync flow as add and edit.
            var dialog = new ConfirmationViewModel(
                () => RunAsync(kind, () => kind.DeleteAsync(id), $"Delete {kind.Type}"), LanguageLocalizer.Instance["AreYouSureYouWantToDelete"],ConfirmationNature.Information);
            await ShowSettingDeleteDialog.Handle(dialog);
        }

        private static async Task<AddEditUnitViewModel> AskAsync(
            string titleKey, GetAppartmentSettingShortDto existing)
        {
            var dialog = existing == null
                ? new AddEditUnitViewModel(titleKey, null)
                : new AddEditUnitViewModel(titleKey, existing);
            // The awaited result is the dialog view model itself, which callers treat as cancelled
            // when it is null.
            return await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditUnitViewModel>(dialog);
        }

        /// <summary>
        /// Shared write flow: busy overlay, reload, audit, uniform failure message.
        /// </summary>
        private async Task RunAsync(ApartmentSettingKind kind, Func<Task> write, string auditAction)
        {
            // Clearing first hides a message left by an earlier failure.
            Report(string.Empty);
            Loaded(false);
            ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
            try
            {
                await write();
                // Only the kind that was written is refreshed. A failing write skips both the
                // refresh and the audit entry.
                await kind.RefreshAsync();
                RaiseLists();
                // An audit failure also lands in the catch, so an error can be shown even though
                // the write itself succeeded.
                await _userAppService.SaveAuditLogs(auditAction, kind.AuditService);
            }
            catch (Exception exception)
            {
                AppLog.Error(exception, "{Action} failed", auditAction);
                // An empty or whitespace exception message falls back to the localized
                // UnexpectedError text.
                Report(string.IsNullOrWhiteSpace(exception.Message)
                    ? LanguageLocalizer.Instance["UnexpectedError"]
                    : exception.Message);
            }
            finally
            {
                // Runs on success and failure alike, so the busy indicator is always turned off
                // again.
                ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
                Loaded(true);
            }
        }

        #endregion
    }
}
