/*
 * Backs a form that submits an employee expense. Construction starts background loading, which
 * fills the employee, category and site lists and reads the justification threshold from the
 * expense policy. A throttled watcher on the typed amount sets NeedsJustification when the parsed
 * amount is above that threshold and no proof file is attached. AttachCommand uploads a picked
 * document and records its file id. SaveCommand checks the form, submits it with that id, and then
 * either closes the sliding panel or shows a localized message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using CytaVex.Files;
using CytaVex.Hr;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Hr.ViewModels;

public class AddExpenseViewModel : LazyLoadedViewModelBase
{
    private readonly IExpenseService _expenses;
    private readonly IEmployeeService _employees;
    private readonly IConstructionAppService _construction;
    private readonly IFilesService _files;

    /// <summary>
    /// Id of the uploaded proof. It stays null until AttachAsync gets a stored file back, and it is
    /// sent as is on save.
    /// </summary>
    private Guid? _justificationFileId;
    /// <summary>
    /// Zero until OnLoadAsync copies the policy's JustificationThreshold into it.
    /// </summary>
    private decimal _threshold;

    [Reactive] public List<EmployeeDto> Employees { get; set; } = new();
    [Reactive] public EmployeeDto? SelectedEmployee { get; set; }
    [Reactive] public List<ExpenseCategoryDto> Categories { get; set; } = new();
    [Reactive] public ExpenseCategoryDto? SelectedCategory { get; set; }
    [Reactive] public DateTime? Date { get; set; } = DateTime.Today;
    [Reactive] public string AmountText { get; set; } = string.Empty;
    [Reactive] public string Note { get; set; } = string.Empty;
    [Reactive] public List<ExpenseSiteOption> Sites { get; set; } = new();
    [Reactive] public ExpenseSiteOption? SelectedSite { get; set; }
    [Reactive] public string JustificationName { get; set; } = string.Empty;
    [Reactive] public bool NeedsJustification { get; set; }
    [Reactive] public string ThresholdHint { get; set; } = string.Empty;
    [Reactive] public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Computed from Message, so Report raises its change notification by hand.
    /// </summary>
    public bool HasMessage => !string.IsNullOrEmpty(Message);
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> AttachCommand { get; }

    public AddExpenseViewModel(IExpenseService expenses, IEmployeeService employees, IConstructionAppService construction, IFilesService files)
    {
        _expenses = expenses;
        _employees = employees;
        _construction = construction;
        _files = files;

        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddExpenseViewModel>());
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        AttachCommand = ReactiveCommand.CreateFromTask(AttachAsync);

        // The proof stops being required the moment the amount drops back under the policy threshold.
        this.WhenAnyValue(x => x.AmountText)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(text => NeedsJustification = Amount() is > 0 and var value && value > _threshold && _justificationFileId == null);

        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        var employees = await _employees.GetEmployeesAsync();
        // Departed employees are left out, so they cannot be picked for a new expense.
        Employees = employees.Where(dto => dto.Status != EmployeeStatus.Departed).ToList();

        Categories = await _expenses.GetCategoriesAsync(false);
        // Preselects the first category, or null when the list comes back empty.
        SelectedCategory = Categories.FirstOrDefault();

        var progress = await _construction.GetAllProgressAsync();
        // Rows without a Carrier are dropped because the option is built from its value; the rest
        // are sorted by site name.
        Sites = progress.Where(row => row.Carrier != null)
            .Select(row => new ExpenseSiteOption(row.Carrier!.Value, row.SiteName))
            .OrderBy(option => option.Name)
            .ToList();

        var policy = await _expenses.GetPolicyAsync();
        _threshold = policy.JustificationThreshold;
        ThresholdHint = string.Format(LanguageLocalizer.Instance["ExpenseThresholdFormat"], Money.Format(policy.JustificationThreshold));

        Loaded(true);
    }

    private async Task SaveAsync()
    {
        // The checks run in this order and stop at the first missing value, so only one message
        // shows at a time.
        var employee = SelectedEmployee;
        if (employee == null)
        {
            Report("EmployeeNotFound");
            return;
        }

        var category = SelectedCategory;
        if (category == null)
        {
            Report("ExpenseCategoryNotFound");
            return;
        }

        var amount = Amount();
        // Null here also covers zero, negative and unparsable text, because Amount() rejects all
        // of them.
        if (amount == null)
        {
            Report("ExpenseNeedsAmount");
            return;
        }

        try
        {
            // A cleared date falls back to today, and having no selected site sends a null
            // Carrier.
            await _expenses.SubmitAsync(new SubmitExpenseDto
            {
                EmployeeId = employee.Id,
                CategoryId = category.Id,
                Date = Date ?? DateTime.Today,
                Amount = amount.Value,
                Note = Note,
                Carrier = SelectedSite?.Carrier,
                JustificationFileId = _justificationFileId,
            });
            // The panel closes only after the submit call returns without throwing.
            SlidingContentService.Instance.CloseSlidingContent<AddExpenseViewModel>();
        }
        catch (Exception exception)
        {
            // The exception text is passed to Report as the localizer key.
            Report(exception.Message);
        }
    }

    /// <summary>Picks the justification document and uploads it as a file.</summary>
    private async Task AttachAsync()
    {
        // Without a classic desktop lifetime there is no main window to anchor the picker, so the
        // method returns without doing anything.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime) return;
        var topLevel = TopLevel.GetTopLevel(lifetime.MainWindow!);
        if (topLevel == null) return;

        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = new[] { new FilePickerFileType("Documents (*.pdf, *.jpg, *.png)") { Patterns = new[] { "*.pdf", "*.jpg", "*.jpeg", "*.png" } } }
        });
        var picked = files.FirstOrDefault();
        // Cancelling the dialog returns no file and leaves the current attachment unchanged.
        if (picked == null) return;

        // LocalPath turns sequences like "%20" in the URI path back into the characters the file
        // system expects.
        var path = picked.Path.LocalPath;
        // Reads the whole file into memory because UploadFile takes a byte array.
        await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read);
        using var memory = new MemoryStream();
        await stream.CopyToAsync(memory);

        var name = Uri.UnescapeDataString(picked.Name);
        var stored = await _files.UploadFile(name, memory.ToArray());
        // A null result keeps the previous file id and name.
        if (stored == null) return;

        _justificationFileId = stored.Id;
        JustificationName = name;
        // Clears the flag at once instead of waiting for the amount watcher to run again.
        NeedsJustification = false;
    }

    private decimal? Amount()
    {
        // Spaces are removed and commas become dots, so "1 234,50" parses as 1234.50, while
        // "1,234.50" turns into "1.234.50" and fails.
        var text = AmountText.Replace(" ", string.Empty).Replace(",", ".");
        // Only values above zero pass; "0" or "-5" return null, the same as unparsable text.
        return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) && value > 0 ? value : null;
    }

    private void Report(string key)
    {
        Message = LanguageLocalizer.Instance[key];
        this.RaisePropertyChanged(nameof(HasMessage));
    }
}
