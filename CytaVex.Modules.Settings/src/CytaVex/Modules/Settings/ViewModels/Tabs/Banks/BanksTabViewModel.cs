/*
 * Backs the banks settings tab. It loads banks from `ICreditFileService` into editable `BankRow`
 * items and lets the user add a bank, save every row, toggle a bank's active flag, and edit the
 * bank's ordered list of document templates. Each successful write reloads the list, which
 * replaces `Banks` with fresh rows. The template editor is open while `EditedBank` is set.
 * `LoadTemplateAsync` opens it by filling `Documents`, and `CloseTemplate` clears it. `Report`
 * sets the status text and error flag for every outcome.
 */
using System.Reactive;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Domain;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Financing;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Threading.Tasks;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Banks;

/// <summary>
/// Editable row built from a `BankDto` by `ReloadAsync`. Changes to its properties stay local until
/// `SaveCommand` or `ToggleCommand` sends them.
/// </summary>
public sealed class BankRow : ReactiveObject
{
	[Reactive]
	public string Name { get; set; } = string.Empty;


	[Reactive]
	public string ShortName { get; set; } = string.Empty;


	[Reactive]
	public bool IsActive { get; set; }


	[Reactive]
	public int DocumentCount { get; set; }


	public required Guid Id { get; init; }

	/// <summary>
	/// Passes the count together with the one-document and many-document resource keys, so the text
	/// agrees with `DocumentCount`.
	/// </summary>
	public string DocumentCountText => Plural.Sentence(DocumentCount, "BankDocumentsOne", "BankDocumentsMany");
}

/// <summary>
/// One editable line of a bank's document template. The list position, not a stored field, becomes
/// its `Order` on save.
/// </summary>
public sealed class BankDocumentRow : ReactiveObject
{
	[Reactive]
	public string Name { get; set; } = string.Empty;


	[Reactive]
	public int DueDays { get; set; }
}

public class BanksTabViewModel : LazyLoadedViewModelBase
{
	private readonly ICreditFileService _credit;

	[Reactive]
	public ObservableCollection<BankRow> Banks { get; set; } = new ObservableCollection<BankRow>();


	[Reactive]
	public string NewBankName { get; set; } = string.Empty;


	[Reactive]
	public string NewBankShortName { get; set; } = string.Empty;


	[Reactive]
	public BankRow? EditedBank { get; set; }


	/// <summary>
	/// These two values are computed from `EditedBank`, so the code that sets `EditedBank` raises
	/// their change notifications by hand.
	/// </summary>
	public bool IsEditingTemplate => EditedBank is not null;

	/// <summary>
	/// The localized format receives the bank name as argument 0.
	/// </summary>
	public string TemplateTitle => ((EditedBank == null) ? string.Empty : string.Format(LanguageLocalizer.Instance["BankTemplateOfFormat"], EditedBank.Name));

	[Reactive]
	public ObservableCollection<BankDocumentRow> Documents { get; set; } = new ObservableCollection<BankDocumentRow>();


	[Reactive]
	public string Message { get; set; } = string.Empty;


	[Reactive]
	public bool IsMessageAnError { get; set; }


	public ReactiveCommand<Unit, Unit> AddCommand { get; }

	public ReactiveCommand<Unit, Unit> SaveCommand { get; }

	public ReactiveCommand<BankRow, Unit> ToggleCommand { get; }

	public ReactiveCommand<BankRow, Unit> EditTemplateCommand { get; }

	public ReactiveCommand<Unit, Unit> AddDocumentCommand { get; }

	public ReactiveCommand<BankDocumentRow, Unit> RemoveDocumentCommand { get; }

	public ReactiveCommand<Unit, Unit> SaveTemplateCommand { get; }

	public ReactiveCommand<Unit, Unit> CloseTemplateCommand { get; }

	/// <summary>
	/// Computed from `Message`, so `Report` raises its notification after setting `Message`.
	/// </summary>
	public bool HasMessage => !string.IsNullOrEmpty(Message);

	public BanksTabViewModel(ICreditFileService credit)
	{
		_credit = credit;
		AddCommand = ReactiveCommand.CreateFromTask(AddAsync);
		SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
		ToggleCommand = ReactiveCommand.CreateFromTask<BankRow>(ToggleAsync);
		EditTemplateCommand = ReactiveCommand.Create<BankRow>(EditTemplate);
		AddDocumentCommand = ReactiveCommand.Create(AddDocument);
		RemoveDocumentCommand = ReactiveCommand.Create<BankDocumentRow>(RemoveDocument);
		SaveTemplateCommand = ReactiveCommand.CreateFromTask(SaveTemplateAsync);
		CloseTemplateCommand = ReactiveCommand.Create(CloseTemplate);
		BeginLoading();
	}

	protected override async Task OnLoadAsync()
	{
		// `Loaded(true)` runs only after `Banks` is filled. If the reload throws, it is not
		// reached.
		await ReloadAsync().ConfigureAwait(continueOnCapturedContext: true);
		Loaded(true);
	}

	private async Task ReloadAsync()
	{
		// The list is replaced rather than updated, so row objects held elsewhere stop being part
		// of `Banks` after any reload. Unsaved edits in the old rows are lost. A null short name
		// becomes empty.
		List<BankDto> banks = await _credit.GetBanksAsync(true).ConfigureAwait(continueOnCapturedContext: true);
		Banks = new ObservableCollection<BankRow>(banks.Select((BankDto bank) => new BankRow
		{
			Id = bank.Id,
			Name = bank.Name,
			ShortName = (bank.ShortName ?? string.Empty),
			IsActive = bank.IsActive,
			DocumentCount = bank.DocumentTemplates.Count
		}));
	}

	private async Task AddAsync()
	{
		try
		{
			// `Guid.Empty` is passed as the id for a new bank, and new banks always start active.
			// The inputs are cleared only after the save succeeds, so a rejected entry stays in
			// the fields.
			await _credit.SaveBankAsync(Guid.Empty, NewBankName, NewBankShortName, isActive: true).ConfigureAwait(continueOnCapturedContext: true);
			NewBankName = string.Empty;
			NewBankShortName = string.Empty;
			await ReloadAsync().ConfigureAwait(continueOnCapturedContext: true);
			Report(LanguageLocalizer.Instance["BankSaved"], isError: false);
		}
		catch (AppException ex)
		{
			// The `AppException` message is used as a localization key.
			Report(LanguageLocalizer.Instance[ex.Message], isError: true);
		}
		catch (Exception exception)
		{
			AppLog.Error(exception, "Création d'une banque de crédit");
			Report(LanguageLocalizer.Instance["UnexpectedError"], isError: true);
		}
	}

	private async Task SaveAsync()
	{
		try
		{
			// Rows are saved one at a time. If one fails, the earlier saves remain, and the reload
			// is skipped, so the grid keeps the user's edits.
			foreach (BankRow bank in Banks)
			{
				await _credit.SaveBankAsync(bank.Id, bank.Name, bank.ShortName, bank.IsActive).ConfigureAwait(continueOnCapturedContext: true);
			}
			await ReloadAsync().ConfigureAwait(continueOnCapturedContext: true);
			Report(LanguageLocalizer.Instance["BankSaved"], isError: false);
		}
		catch (AppException ex)
		{
			Report(LanguageLocalizer.Instance[ex.Message], isError: true);
		}
		catch (Exception exception)
		{
			AppLog.Error(exception, "Enregistrement des banques de crédit");
			Report(LanguageLocalizer.Instance["UnexpectedError"], isError: true);
		}
	}

	private async Task ToggleAsync(BankRow? row)
	{
		if (row == null)
		{
			return;
		}
		try
		{
			// The inverted flag is sent. `row` is the pre-reload object, so `row.IsActive` still
			// holds the old value on the next lines. For example, an active bank gets
			// "BankDeactivated".
			await _credit.SaveBankAsync(row.Id, row.Name, row.ShortName, !row.IsActive).ConfigureAwait(continueOnCapturedContext: true);
			await ReloadAsync().ConfigureAwait(continueOnCapturedContext: true);
			Report(LanguageLocalizer.Instance[row.IsActive ? "BankDeactivated" : "BankReactivated"], isError: false);
		}
		catch (AppException ex)
		{
			Report(LanguageLocalizer.Instance[ex.Message], isError: true);
		}
		catch (Exception exception)
		{
			AppLog.Error(exception, "Activation d'une banque de crédit");
			Report(LanguageLocalizer.Instance["UnexpectedError"], isError: true);
		}
	}

	private void EditTemplate(BankRow? row)
	{
		if (row != null)
		{
			// The task is not awaited. Its failures are logged and reported inside
			// `LoadTemplateAsync`.
			LoadTemplateAsync(row);
		}
	}

	private async Task LoadTemplateAsync(BankRow row)
	{
		try
		{
			// Templates are read fresh from the service instead of from the row. If the bank no
			// longer exists, the editor does not open.
			BankDto bank = (await _credit.GetBanksAsync(true).ConfigureAwait(continueOnCapturedContext: true)).FirstOrDefault((BankDto candidate) => candidate.Id == row.Id);
			if (bank != null)
			{
				Documents = new ObservableCollection<BankDocumentRow>(from template in bank.DocumentTemplates
					orderby template.Order
					select new BankDocumentRow
					{
						Name = template.Name,
						DueDays = template.DueDays
					});
				// `EditedBank` is set after `Documents` is filled, so the editor opens with its
				// list ready.
				EditedBank = row;
				this.RaisePropertyChanged("IsEditingTemplate");
				this.RaisePropertyChanged("TemplateTitle");
			}
		}
		catch (Exception exception)
		{
			AppLog.Error(exception, "Ouverture du mod\u00e8le de pi\u00e8ces d'une banque");
			Report(LanguageLocalizer.Instance["UnexpectedError"], isError: true);
		}
	}

	private void AddDocument()
	{
		// A new line starts with an empty name and 15 due days. Lines still nameless at save time
		// are dropped.
		Documents.Add(new BankDocumentRow
		{
			DueDays = 15
		});
	}

	private void RemoveDocument(BankDocumentRow? row)
	{
		if (row != null)
		{
			Documents.Remove(row);
		}
	}

	private async Task SaveTemplateAsync()
	{
		BankRow? bankRow = EditedBank;
		if (bankRow == null)
		{
			return;
		}
		try
		{
			// Blank-named lines are filtered out before indexing, so `Order` has no gaps. For
			// example, lines [A, "", B] save as A with order 0 and B with order 1.
			await _credit.SaveBankTemplateAsync(bankRow.Id, Documents
				.Where((BankDocumentRow row) => !string.IsNullOrWhiteSpace(row.Name))
				.Select((BankDocumentRow row, int index) => new BankDocumentTemplateDto
				{
					Name = row.Name,
					DueDays = row.DueDays,
					Order = index
				}).ToList()).ConfigureAwait(continueOnCapturedContext: true);
			await ReloadAsync().ConfigureAwait(continueOnCapturedContext: true);
			// The editor closes only after the save and reload succeed. On failure it stays open
			// with the user's lines.
			CloseTemplate();
			Report(LanguageLocalizer.Instance["BankTemplateSaved"], isError: false);
		}
		catch (AppException ex)
		{
			Report(LanguageLocalizer.Instance[ex.Message], isError: true);
		}
		catch (Exception exception)
		{
			AppLog.Error(exception, "Enregistrement du modèle de pièces d'une banque");
			Report(LanguageLocalizer.Instance["UnexpectedError"], isError: true);
		}
	}

	private void CloseTemplate()
	{
		EditedBank = null;
		Documents = new ObservableCollection<BankDocumentRow>();
		this.RaisePropertyChanged("IsEditingTemplate");
		this.RaisePropertyChanged("TemplateTitle");
	}

	private void Report(string message, bool isError)
	{
		Message = message;
		IsMessageAnError = isError;
		this.RaisePropertyChanged("HasMessage");
	}
}
