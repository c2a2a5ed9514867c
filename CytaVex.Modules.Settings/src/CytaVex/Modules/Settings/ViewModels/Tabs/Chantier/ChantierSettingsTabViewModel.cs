/*
 * Backs the chantier settings tab. It loads the reception policy into nullable decimal fields on
 * lazy load, then saves them back as whole numbers. After a save it shows the values the service
 * returned. Status text comes from a localization key passed to `Report`.
 */
using System;
using System.Reactive;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Chantier;
using CytaVex.Domain;
using CytaVex.Apps.MVVM.Services.Localization;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Threading.Tasks;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Chantier;

public class ChantierSettingsTabViewModel : LazyLoadedViewModelBase
{
	private readonly IReceptionAppService _receptions;

	/// <summary>
	/// These are nullable decimals, so an empty input is held as null and only becomes an integer
	/// in `SaveAsync`.
	/// </summary>
	[Reactive]
	public decimal? ParfaitAchevementMonths { get; set; }

	[Reactive]
	public decimal? BonFonctionnementMonths { get; set; }

	[Reactive]
	public decimal? DecennaleYears { get; set; }

	[Reactive]
	public decimal? MinGapMonths { get; set; }

	[Reactive]
	public decimal? RetentionReleaseMonths { get; set; }

	[Reactive]
	public string Message { get; set; }

	public ReactiveCommand<Unit, Unit> SaveCommand { get; }

	public bool HasMessage => !string.IsNullOrEmpty(Message);

	public ChantierSettingsTabViewModel(IReceptionAppService receptions)
	{
		Message = string.Empty;
		_receptions = receptions;
		SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
		BeginLoading();
	}

	protected override async Task OnLoadAsync()
	{
		// There is no error handling here. If `GetPolicyAsync` throws, the fields stay empty and
		// `Loaded(true)` is not called.
		ReceptionPolicyDto policy = await _receptions.GetPolicyAsync().ConfigureAwait(continueOnCapturedContext: true);
		ParfaitAchevementMonths = policy.ParfaitAchevementMonths;
		BonFonctionnementMonths = policy.BonFonctionnementMonths;
		DecennaleYears = policy.DecennaleYears;
		MinGapMonths = policy.MinGapMonths;
		RetentionReleaseMonths = policy.RetentionReleaseMonths;
		Loaded(true);
	}

	private async Task SaveAsync()
	{
		try
		{
			decimal? num = RetentionReleaseMonths;
			// The decimal is truncated toward zero, so 2.9 months saves as 2. An empty field
			// saves as 0, like the other fields below.
			int? retentionReleaseMonths = ((!num.HasValue) ? null : new int?((int)num.GetValueOrDefault()));
			ReceptionPolicyDto policy = await _receptions.SavePolicyAsync(new ReceptionPolicyDto
			{
				ParfaitAchevementMonths = (int)(ParfaitAchevementMonths ?? 0m),
				BonFonctionnementMonths = (int)(BonFonctionnementMonths ?? 0m),
				DecennaleYears = (int)(DecennaleYears ?? 0m),
				MinGapMonths = (int)(MinGapMonths ?? 0m),
				RetentionReleaseMonths = retentionReleaseMonths ?? 0
			}).ConfigureAwait(continueOnCapturedContext: true);
			// Fields are overwritten with the returned policy, so the truncation shows on screen.
			// For example, 2.9 typed for a field reads 2 after saving.
			ParfaitAchevementMonths = policy.ParfaitAchevementMonths;
			BonFonctionnementMonths = policy.BonFonctionnementMonths;
			DecennaleYears = policy.DecennaleYears;
			MinGapMonths = policy.MinGapMonths;
			RetentionReleaseMonths = policy.RetentionReleaseMonths;
			Report("ChantierSettingsSaved");
		}
		catch (AppException ex)
		{
			// The `AppException` message is treated as a localization key by `Report`.
			Report(ex.Message);
		}
		catch (Exception exception)
		{
			AppLog.Error(exception, "Enregistrement de la politique de r\u00e9ception");
			Report("UnexpectedError");
		}
	}

	/// <summary>
	/// Takes a resource key, not display text, and raises `HasMessage` because that property is
	/// computed from `Message`.
	/// </summary>
	private void Report(string key)
	{
		Message = LanguageLocalizer.Instance[key];
		this.RaisePropertyChanged("HasMessage");
	}
}
