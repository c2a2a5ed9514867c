/*
 * Drives a sliding panel that either files a leave request or records a leave already taken,
 * depending on the mode given by the panel context. The lists of employees and leave types are
 * loaded once on load. Changes to the employee, type or dates trigger a throttled balance refresh,
 * which shows the remaining entitlement and flags requests that exceed it. An optional
 * justification file is uploaded first, and its id is kept until save. Validation and service
 * errors appear in Message, and the panel closes itself only after a successful save.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Files;
using CytaVex.Hr;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace CytaVex.Modules.Hr.ViewModels
{
    public class AddLeaveViewModel : LazyLoadedViewModelBase
    {
        private readonly ILeaveService _leaves;
        private readonly IEmployeeService _employees;
        private readonly IFilesService _files;
        /// <summary>
        /// Set by AttachAsync after a successful upload, and passed only to RecordAsync, never to
        /// RequestAsync.
        /// </summary>
        private Guid? _justificationFileId;

        public AddLeaveViewModel(ILeaveService leaves, IEmployeeService employees, IFilesService files, LeavePanelContext context)
        {
            _leaves = leaves;
            _employees = employees;
            _files = files;
            IsRecord = context.IsRecord;

            CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddLeaveViewModel>());
            SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
            AttachCommand = ReactiveCommand.CreateFromTask(AttachAsync);

            // WhenAnyValue also emits the current values on subscribe, so one refresh runs at
            // start. The throttle collapses quick edits into a single refresh 150 ms after the
            // last change. ObserveOn makes the property writes in RefreshBalanceAsync run on the
            // UI thread.
            this.WhenAnyValue(x => x.SelectedEmployee, x => x.SelectedType, x => x.From, x => x.To)
                .Throttle(TimeSpan.FromMilliseconds(150))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(state => _ = RefreshBalanceAsync());

            BeginLoading();
        }

        // Le même panneau sert aux deux : saisir une demande, ou enregistrer un congé déjà
        // pris (un absentéisme) à partir de la fiche du salarié.
        public bool IsRecord { get; }

        /// <summary>
        /// The localizer key depends on the mode, so the same panel shows a different heading when
        /// recording.
        /// </summary>
        public string Title => LanguageLocalizer.Instance[IsRecord ? "LeaveRecordDo" : "LeaveRequestDo"];

        [Reactive] public List<EmployeeDto> Employees { get; set; } = new();
        [Reactive] public EmployeeDto? SelectedEmployee { get; set; }
        [Reactive] public List<LeaveTypeDto> Types { get; set; } = new();
        [Reactive] public LeaveTypeDto? SelectedType { get; set; }
        [Reactive] public DateTime? From { get; set; } = DateTime.Today;
        [Reactive] public DateTime? To { get; set; } = DateTime.Today;
        [Reactive] public string Note { get; set; } = string.Empty;
        [Reactive] public string BalanceText { get; set; } = string.Empty;
        public bool HasBalance => !string.IsNullOrEmpty(BalanceText);
        [Reactive] public bool IsOverBalance { get; set; }
        [Reactive] public string JustificationName { get; set; } = string.Empty;
        [Reactive] public string Message { get; set; } = string.Empty;
        public bool HasMessage => !string.IsNullOrEmpty(Message);

        public ReactiveCommand<Unit, Unit> CloseCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveCommand { get; }
        public ReactiveCommand<Unit, Unit> AttachCommand { get; }

        protected override async Task OnLoadAsync()
        {
            var employees = await _employees.GetEmployeesAsync();
            // Resigned employees are excluded from the picker, so no leave can be entered for them
            // here.
            Employees = employees.Where(dto => dto.Status != EmployeeStatus.Resigned).ToList();
            Types = await _leaves.GetTypesAsync(includeInactive: false);
            // Preselects the first active type, or null when there is none, which SaveAsync then
            // rejects.
            SelectedType = Types.FirstOrDefault();
            Loaded(true);
        }

        private async Task RefreshBalanceAsync()
        {
            var employee = SelectedEmployee;
            if (employee == null)
            {
                BalanceText = string.Empty;
                IsOverBalance = false;
                // HasBalance is computed and not reactive, so its change must be raised by hand
                // after BalanceText changes.
                this.RaisePropertyChanged(nameof(HasBalance));
                return;
            }
            // The balance year comes from the start date, or from today when no start date is set.
            var year = (From ?? DateTime.Today).Year;
            var balance = await _leaves.BalanceAsync(employee.Id, year);
            BalanceText = string.Format(
                LanguageLocalizer.Instance["LeaveBalanceFormat"],
                balance.Remaining.ToString("0.#", CytaVex.Formatting.FrenchTypography.French),
                balance.Entitled.ToString("0.#", CytaVex.Formatting.FrenchTypography.French),
                year);
            // Counts calendar days inclusively: from the 3rd to the 7th gives 4 + 1 = 5. If a date
            // is missing or To is before From, the count is 0, so nothing is flagged.
            var requested = From is { } df && To is { } dt && dt >= df
                ? (decimal)(dt.Date - df.Date).Days + 1
                : 0;
            // Only types that count against the balance can be over it. For example, with 3 days
            // remaining and 5 requested, the flag is true.
            IsOverBalance = (SelectedType?.CountsAgainstBalance ?? false) && requested > balance.Remaining;
            this.RaisePropertyChanged(nameof(HasBalance));
        }

        private async Task SaveAsync()
        {
            var employee = SelectedEmployee;
            if (employee == null) { Report("EmployeeNotFound"); return; }
            var type = SelectedType;
            if (type == null) { Report("LeaveTypeNotFound"); return; }
            // Both dates must be set. Their order is not checked here.
            if (From is not { } from || To is not { } to) { Report("LeavePeriodInvalid"); return; }
            try
            {
                if (IsRecord)
                    await _leaves.RecordAsync(employee.Id, type.Id, from, to, Note, _justificationFileId);
                else
                    await _leaves.RequestAsync(employee.Id, type.Id, from, to, Note);
                // The panel closes only when the service call returns. On an exception, it stays
                // open with the message shown.
                SlidingContentService.Instance.CloseSlidingContent<AddLeaveViewModel>();
            }
            catch (Exception ex)
            {
                Report(ex.Message);
            }
        }

        private async Task AttachAsync()
        {
            // Outside a classic desktop lifetime, there is no main window to anchor the picker, so
            // the command does nothing.
            if ((Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime) is not { } lifetime) return;
            if (Avalonia.Controls.TopLevel.GetTopLevel(lifetime.MainWindow!) is not { } top) return;
            // Cancelling the picker yields no files, so FirstOrDefault gives null and the method
            // returns.
            var picked = (await top.StorageProvider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                AllowMultiple = false,
                FileTypeFilter = [new Avalonia.Platform.Storage.FilePickerFileType("Documents (*.pdf, *.jpg, *.png)") { Patterns = ["*.pdf", "*.jpg", "*.jpeg", "*.png"] }]
            })).FirstOrDefault();
            if (picked == null) return;
            try
            {
                // The picker gives a file URI whose path is percent-encoded. LocalPath decodes it, so
                // "%20" is a space again, and drops the slash before a Windows drive letter.
                var path = picked.Path.LocalPath;
                // The whole file is read into memory because UploadFile takes a byte array.
                await using var stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                await using var memory = new System.IO.MemoryStream();
                await stream.CopyToAsync(memory);
                var name = Uri.UnescapeDataString(picked.Name);
                var file = await _files.UploadFile(name, memory.ToArray());
                // A null upload result leaves any earlier attachment id and name unchanged.
                if (file is not null)
                {
                    _justificationFileId = file.Id;
                    JustificationName = name;
                }
            }
            catch (Exception ex)
            {
                Report(ex.Message);
            }
        }

        /// <summary>
        /// Treats its argument as a localizer key, and raises HasMessage by hand because it is
        /// computed.
        /// </summary>
        private void Report(string key)
        {
            Message = LanguageLocalizer.Instance[key];
            this.RaisePropertyChanged(nameof(HasMessage));
        }
    }
}
