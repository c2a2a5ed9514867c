/*
 * Lists notaries and edits them through one shared form, with creation and update told apart by
 * the id being edited. Loading follows LazyLoadedViewModelBase: BeginLoading starts it, and
 * OnLoadAsync fetches the rows before calling Loaded. Saving the form and toggling a row both go
 * through RunAsync. On success RunAsync resets the form to a new entry and reloads the list. On
 * failure it shows a localized message and keeps the form as typed.
 */
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Legal;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Legal.ViewModels;

/// <summary>
/// Base (référentiel) des notaires.
/// </summary>
public class NotaryRegistryViewModel : LazyLoadedViewModelBase
{
    private readonly ILegalChainService _legal;
    /// <summary>
    /// Guid.Empty means the form creates a new notary. EditCommand sets the selected row's id, and
    /// a successful RunAsync sets it back to empty.
    /// </summary>
    private Guid _editingId = Guid.Empty;

    public NotaryRegistryViewModel(ILegalChainService legal)
    {
        _legal = legal;
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<NotaryRegistryViewModel>());
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        EditCommand = ReactiveCommand.Create<NotaryRow?>(row =>
        {
            if (row is null) return;
            _editingId = row.Dto.Id;
            Name = row.Dto.Name;
            Office = row.Dto.Office ?? string.Empty;
            Phone = row.Dto.Phone ?? string.Empty;
            Email = row.Dto.Email ?? string.Empty;
            IsActive = row.Dto.IsActive;
            // FormTitle is computed from a plain field rather than a reactive property, so its
            // change has to be raised by hand.
            this.RaisePropertyChanged(nameof(FormTitle));
        });
        ToggleActiveCommand = ReactiveCommand.CreateFromTask<NotaryRow?>(async row =>
        {
            if (row is null) return;
            var dto = row.Dto;
            // Flips the flag on the row's existing DTO and saves that object. Going through
            // RunAsync also clears the form and reloads the rows on success.
            dto.IsActive = !dto.IsActive;
            await RunAsync(() => _legal.SaveNotaryAsync(dto));
        });
        // CanSave is derived from Name, so bindings on it are refreshed each time Name changes.
        this.WhenAnyValue(x => x.Name).Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));
        BeginLoading();
    }

    [Reactive] public List<NotaryRow> Rows { get; set; } = new();
    /// <summary>
    /// Rows is replaced as a whole list, so HasRows is refreshed by ReloadAsync after each
    /// assignment.
    /// </summary>
    public bool HasRows => Rows.Count > 0;
    [Reactive] public string Name { get; set; } = string.Empty;
    [Reactive] public string Office { get; set; } = string.Empty;
    [Reactive] public string Phone { get; set; } = string.Empty;
    [Reactive] public string Email { get; set; } = string.Empty;
    [Reactive] public bool IsActive { get; set; } = true;
    public bool CanSave => !string.IsNullOrWhiteSpace(Name);
    public string FormTitle => LanguageLocalizer.Instance[_editingId == Guid.Empty ? "NotaryNew" : "NotaryEdit"];
    [Reactive] public string Message { get; set; } = string.Empty;
    public bool HasMessage => !string.IsNullOrEmpty(Message);

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<NotaryRow?, Unit> EditCommand { get; }
    public ReactiveCommand<NotaryRow?, Unit> ToggleActiveCommand { get; }

    protected override async Task OnLoadAsync()
    {
        await ReloadAsync();
        Loaded();
    }

    private async Task ReloadAsync()
    {
        var notaires = await _legal.GetNotariesAsync();
        Rows = notaires.Select(n => new NotaryRow(n)).ToList();
        this.RaisePropertyChanged(nameof(HasRows));
    }

    private async Task SaveAsync()
    {
        // SaveCommand is created without a can-execute condition, so this check is what blocks
        // saving a blank name.
        if (!CanSave) return;
        await RunAsync(() => _legal.SaveNotaryAsync(new NotaryDto
        {
            Id = _editingId,
            Name = Name.Trim(),
            Office = Office,
            Phone = Phone,
            Email = Email,
            IsActive = IsActive
        }));
    }

    private async Task RunAsync(Func<Task<NotaryDto>> action)
    {
        try
        {
            // The returned DTO is ignored, and the list is fetched again instead.
            await action();
            _editingId = Guid.Empty;
            Name = Office = Phone = Email = string.Empty;
            IsActive = true;
            Message = string.Empty;
            this.RaisePropertyChanged(nameof(FormTitle));
            this.RaisePropertyChanged(nameof(HasMessage));
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            // The exception message is used as the localization key.
            Message = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasMessage));
        }
    }
}
