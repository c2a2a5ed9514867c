/*
 * Shows and edits one legal chain in a sliding panel. It loads the notary list and the chain, and
 * turns each step into a LegalStepRow. The operator can advance or revert a step, pick a notary,
 * switch the chain kind, attach a file or close the chain. Every change goes through the chain
 * service, which returns the updated chain, and Reload takes that result to rebuild the rows and
 * re-raise the derived properties. An uploaded file is held as a pending attachment id until the
 * next advance or reload. A failing service call becomes a localized Error message instead of
 * escaping the command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Files;
using CytaVex.Legal;
using CytaVex.Modularity;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;

namespace CytaVex.Modules.Legal.ViewModels;

/// <summary>
/// One row of the timeline: the step's label, the date it was reached and whether
/// a document is attached to it.
/// </summary>
public sealed class LegalStepRow : ReactiveObject
{
  /// <summary>
  /// Date the operator enters for reaching this step; AdvanceAsync falls back to today when it is
  /// left empty.
  /// </summary>
  [Reactive] public DateTime? DateInput { get; set; }

  public LegalStepDto Dto { get; }

  public LegalStepRow(LegalStepDto dto)
  {
    Dto = dto;
  }

  /// <summary>
  /// The resource key is built from the enum member name, so each LegalStepKind value needs a
  /// matching LegalStep-prefixed entry in the localizer.
  /// </summary>
  public string Label => LanguageLocalizer.Instance[$"LegalStep{Dto.Kind}"];

  public bool IsReached => Dto.IsReached;
  /// <summary>
  /// Day.month.year text of the reached date, or empty while the step has no date.
  /// </summary>
  public string ReachedText => Dto.ReachedAt?.ToString("dd.MM.yyyy") ?? string.Empty;
  public bool HasAttachment => Dto.AttachmentId.HasValue;
  public bool IsCurrent => Dto.IsCurrent;
  public bool IsLate => Dto.IsLate;
  public bool IsCritical => Dto.IsCritical;
  /// <summary>
  /// Picks the singular or plural resource by the number of days the step has waited.
  /// </summary>
  public string WaitingText => Plural.Sentence(Dto.DaysWaiting, "LegalWaitingOne", "LegalWaitingMany");

  /// The step needs a document — either already attached or about to be.
  public bool NeedsDocument => Dto.Kind == LegalStepKind.DeedSigned || HasAttachment;
}

/// <summary>
/// The record of one chain: its steps, its notary and the document to attach to
/// the next step.
/// </summary>
public class LegalChainDetailViewModel : LazyLoadedViewModelBase, IEntityPage
{
  private readonly ILegalChainService _legal;
  private readonly IFilesService _files;
  private readonly LegalChainDetailContext _context;
  /// <summary>
  /// Id of a file uploaded by AttachAsync but not yet sent; AdvanceAsync passes it along and Reload
  /// clears it, so one upload goes with at most one advance.
  /// </summary>
  private Guid? _pendingAttachmentId;

  public LegalChainDetailViewModel(
    ILegalChainService legal,
    IFilesService files,
    LegalChainDetailContext context)
  {
    _legal = legal;
    _files = files;
    _context = context;

    CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<LegalChainDetailViewModel>());
    AttachCommand = ReactiveCommand.CreateFromTask(AttachAsync);
    AdvanceCommand = ReactiveCommand.CreateFromTask<LegalStepRow>(AdvanceAsync);
    RevertCommand = ReactiveCommand.CreateFromTask<LegalStepRow>(RevertAsync);
    BeginCloseChainCommand = ReactiveCommand.Create(() => { IsClosing = true; });
    ConfirmCloseChainCommand = ReactiveCommand.CreateFromTask(CloseChainAsync);
    DismissCloseChainCommand = ReactiveCommand.Create(() => { IsClosing = false; });
    SwitchKindCommand = ReactiveCommand.CreateFromTask(SwitchKindAsync);

    // Pushes notary picks to the service. WhenAnyValue emits the current value on subscription,
    // and Skip(1) drops that first emission so subscribing alone sends nothing.
    this.WhenAnyValue(x => x.SelectedNotary)
        .Skip(1)
        .Subscribe(notary => SetNotaryAsync(notary));

    BeginLoading();
  }

  [Reactive] public LegalChainDto? Chain { get; set; }

  /// <summary>
  /// Falls back to the chain id from the opening context until the chain has loaded.
  /// </summary>
  public EntityRef EntityRef => new("legalchain", Chain?.Id ?? _context.ChainId);
  public string EntityDisplayName => Chain?.ApartmentName ?? string.Empty;

  public bool HasChain => Chain != null;

  [Reactive] public List<LegalStepRow> Steps { get; set; } = new();
  [Reactive] public List<NotaryDto> Notaries { get; set; } = new();

  [Reactive] public NotaryDto? SelectedNotary { get; set; }

  [Reactive] public string AttachedFileName { get; set; } = string.Empty;
  [Reactive] public bool IsClosing { get; set; }
  [Reactive] public string ClosureReason { get; set; } = string.Empty;
  [Reactive] public string Error { get; set; } = string.Empty;

  public bool HasError => !string.IsNullOrEmpty(Error);

  public string Title => Chain is null ? string.Empty : $"{Chain.ApartmentName} — {Chain.ClientName}";
  public string KindLabel => Chain is null
      ? string.Empty
      : LanguageLocalizer.Instance[Chain.Kind == LegalChainKind.VendiCompra ? "LegalKindVsp" : "LegalKindCompleted"];

  /// Switchable only while no step has been reached yet: the first reached step fixes the chain.
  public bool CanSwitchKind => Chain?.Status == LegalChainStatus.Active && Steps.All(step => !step.IsReached);
  public string SwitchKindLabel => Chain?.Kind == LegalChainKind.VendiCompra
      ? LanguageLocalizer.Instance["LegalSwitchToCompleted"]
      : LanguageLocalizer.Instance["LegalSwitchToVsp"];

  public bool IsActive => Chain?.Status == LegalChainStatus.Active;
  public bool IsClosedWithoutOutcome => Chain?.Status == LegalChainStatus.ClosedWithoutOutcome;
  public string? ClosureText => Chain?.ClosureReason;

  public ReactiveCommand<Unit, Unit> CloseCommand { get; }
  public ReactiveCommand<Unit, Unit> AttachCommand { get; }
  public ReactiveCommand<LegalStepRow, Unit> AdvanceCommand { get; }
  public ReactiveCommand<LegalStepRow, Unit> RevertCommand { get; }
  public ReactiveCommand<Unit, Unit> BeginCloseChainCommand { get; }
  public ReactiveCommand<Unit, Unit> ConfirmCloseChainCommand { get; }
  public ReactiveCommand<Unit, Unit> DismissCloseChainCommand { get; }
  public ReactiveCommand<Unit, Unit> SwitchKindCommand { get; }

  protected override async Task OnLoadAsync()
  {
    // Notaries are fetched first so Reload can match the chain's notary id against them when it
    // sets SelectedNotary.
    Notaries = await _legal.GetNotariesAsync(false);
    Reload(await _legal.GetChainAsync(_context.ChainId));
    Loaded(true);
  }

  private void Reload(LegalChainDto chain)
  {
    // Chain is assigned before SelectedNotary so that, when the notary subscription fires, the
    // guard in SetNotaryAsync compares against the new chain's notary id and sends no request if
    // they match.
    Chain = chain;
    Steps = chain.Steps.Select(dto => new LegalStepRow(dto)).ToList();
    SelectedNotary = Notaries.FirstOrDefault(notary => notary.Id == chain.NotaryId);
    // Any upload not yet used is dropped on every reload, including after a revert or a kind
    // switch.
    _pendingAttachmentId = null;
    AttachedFileName = string.Empty;

    // These properties are computed from Chain and Steps rather than stored, so the view learns of
    // their new values only when they are raised here by name.
    foreach (var property in new[] { nameof(Title), nameof(KindLabel), nameof(CanSwitchKind),
                                     nameof(SwitchKindLabel), nameof(IsActive), nameof(IsClosedWithoutOutcome),
                                     nameof(ClosureText), "HasPendingAttachment", nameof(HasChain) })
      this.RaisePropertyChanged(property);
  }

  /// Opens the picker and uploads the chosen file; it gets attached to the step the
  /// operator is about to advance to.
  private async Task AttachAsync()
  {
    // Only a classic desktop lifetime has a main window to host the picker; otherwise the command
    // does nothing.
    if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
      return;

    var topLevel = Avalonia.Controls.TopLevel.GetTopLevel(desktop.MainWindow!);
    if (topLevel == null)
      return;

    var picked = (await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
    {
      AllowMultiple = false,
      FileTypeFilter = new[]
      {
        new FilePickerFileType("Documents (*.pdf, *.jpg, *.png)")
        {
          Patterns = new[] { "*.pdf", "*.jpg", "*.jpeg", "*.png" }
        }
      }
    })).FirstOrDefault();

    if (picked == null)
      return;

    try
    {
      // The picked path comes escaped as a URI, so its local path is opened: unescaped, with no
      // slash before a Windows drive letter.
      var localPath = picked.Path.LocalPath;
      // The whole file is read into memory because the upload takes a byte array.
      await using var stream = new FileStream(localPath, FileMode.Open, FileAccess.Read);
      using var memory = new MemoryStream();
      await stream.CopyToAsync(memory);

      // The display name is unescaped as well, so a name like a%20b becomes "a b".
      var fileName = Uri.UnescapeDataString(picked.Name);
      var file = await _files.UploadFile(fileName, memory.ToArray());
      // A null result leaves any earlier pending attachment and its name in place.
      if (file != null)
      {
        _pendingAttachmentId = file.Id;
        AttachedFileName = fileName;
        this.RaisePropertyChanged("HasPendingAttachment");
      }
    }
    catch (Exception ex)
    {
      ShowError(ex);
    }
  }

  private async Task AdvanceAsync(LegalStepRow? row)
  {
    // Only the step the chain is on can be advanced; other rows are ignored.
    if (row == null || !row.IsCurrent) return;

    Error = string.Empty;
    try
    {
      // The service returns the whole updated chain, which replaces the view's state through
      // Reload.
      Reload(await _legal.AdvanceAsync(row.Dto.Id, row.DateInput ?? DateTime.Today, _pendingAttachmentId));
    }
    catch (Exception ex)
    {
      ShowError(ex);
    }
  }

  private async Task RevertAsync(LegalStepRow? row)
  {
    // Only a step already reached can be taken back.
    if (row == null || !row.IsReached) return;

    Error = string.Empty;
    try
    {
      Reload(await _legal.RevertAsync(row.Dto.Id));
    }
    catch (Exception ex)
    {
      ShowError(ex);
    }
  }

  private async Task SetNotaryAsync(NotaryDto? notary)
  {
    if (Chain == null || Chain.NotaryId == notary?.Id) return;

    try
    {
      Reload(await _legal.SetNotaryAsync(Chain.Id, notary?.Id));
    }
    catch (Exception ex)
    {
      ShowError(ex);
    }
  }

  private async Task SwitchKindAsync()
  {
    if (Chain == null || !CanSwitchKind) return;

    Error = string.Empty;
    try
    {
      // Toggles between the two kinds: VendiCompra becomes Completed, and any other kind becomes
      // VendiCompra.
      var newKind = Chain.Kind == LegalChainKind.VendiCompra
          ? LegalChainKind.Completed
          : LegalChainKind.VendiCompra;
      Reload(await _legal.SetKindAsync(Chain.Id, newKind));
    }
    catch (Exception ex)
    {
      ShowError(ex);
    }
  }

  private async Task CloseChainAsync()
  {
    if (Chain == null) return;

    Error = string.Empty;
    try
    {
      Reload(await _legal.CloseWithoutOutcomeAsync(Chain.Id, ClosureReason));
      // IsClosing is reset only after a successful call, so when the call throws the confirmation
      // stays open with the error shown.
      IsClosing = false;
    }
    catch (Exception ex)
    {
      ShowError(ex);
    }
  }

  private void ShowError(Exception exception)
  {
    // The exception message is used as a resource key, so service errors appear in the current
    // language when a matching entry exists.
    Error = LanguageLocalizer.Instance[exception.Message];
    // HasError is computed from Error, so its change has to be raised by hand.
    this.RaisePropertyChanged(nameof(HasError));
  }
}
