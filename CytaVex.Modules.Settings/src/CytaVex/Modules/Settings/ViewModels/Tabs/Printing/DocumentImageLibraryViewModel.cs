/*
 * Backs the shared picture library panel. LoadAsync fetches every stored image from a per-call
 * IDocumentImageService and turns each into a row with a decoded preview. PickAsync keeps the
 * picked bytes in _picked and may suggest a name. AddAsync saves those bytes and then reloads the
 * list. DeleteAsync asks for confirmation, deletes inside that confirmation's callback, and
 * reloads only when no label still uses the image.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Text;

using Avalonia.Media.Imaging;

using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Print.Documents;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

/// <summary>
/// Row shown by the image library; the reference is the literal the designer
/// pastes.
/// </summary>
public sealed class DocumentImageRowVm
{
	public Guid Id { get; init; }
	public string Name { get; init; } = string.Empty;
	public string FileName { get; init; } = string.Empty;

	/// <summary>Null when the content does not decode.</summary>
	public Bitmap? Preview { get; init; }

	/// <summary>
	/// For Name "logo" this yields "{{ images.logo }}".
	/// </summary>
	public string Reference => "{{ images." + Name + " }}";
}

/// <summary>
/// Shared picture library. A save or a delete reloads the list from the service.
/// </summary>
public class DocumentImageLibraryViewModel : LazyLoadedViewModelBase
{
	/// <summary>
	/// Bytes of the last picked file. The field is null until PickAsync succeeds and is reset only
	/// after a successful save, so a failed save keeps them for a retry.
	/// </summary>
	private byte[]? _picked;

	public DocumentImageLibraryViewModel() : base()
	{
		NewName = string.Empty;
		PickedFileName = string.Empty;
		Images = [];

		BeginLoading();
	}
	[Reactive] public ObservableCollection<DocumentImageRowVm> Images { get; set; }
	/// <summary>
	/// Computed rather than reactive, so LoadAsync raises its change after replacing Images.
	/// </summary>
	public bool HasImages => Images.Count > 0;
	[Reactive] public string? NewName { get; set; }
	[Reactive] public string? PickedFileName { get; set; }
	public ReactiveCommand<Unit, Unit> PickCommand => ReactiveCommand.CreateFromTask(PickAsync);
	public ReactiveCommand<Unit, Unit> AddCommand => ReactiveCommand.CreateFromTask(AddAsync);
	public ReactiveCommand<DocumentImageRowVm, Unit> DeleteCommand => ReactiveCommand.CreateFromTask<DocumentImageRowVm>(DeleteAsync);
	public ReactiveCommand<Unit, Unit> RefreshCommand => ReactiveCommand.CreateFromTask(LoadAsync);

	public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create(()
		=> SlidingContentService.Instance.CloseSlidingContent<DocumentImageLibraryViewModel>());

	protected override Task OnLoadAsync() => LoadAsync();

	private async Task LoadAsync()
	{
		// The matching Loaded(true) sits after the try/catch, so the loading state ends even when
		// the fetch fails.
		Loaded(false);
		ClearLoadError();

		try
		{
			var service = ApplicationServiceProvider.CreatePerCallService<IDocumentImageService>();
			var rows = await service.GetAllAsync();

			// The whole collection is replaced instead of edited in place. Rows whose content
			// fails to decode get a null Preview.
			Images = [.. rows.Select(row => new DocumentImageRowVm
			{
				Id = row.Id,
				Name = row.Name,
				FileName = row.FileName,
				Preview = Decode(row.Content),
			})];

			this.RaisePropertyChanged(nameof(HasImages));
		}
		catch (Exception ex)
		{
			// The exception message is used as a localization key.
			DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
		}

		Loaded(true);
	}

	private async Task PickAsync()
	{
		var picked = await ImagePicker.PickAsync();
		if (picked is null)
			return;

		// A cancelled pick returns before this point, so an earlier pick stays in effect.
		_picked = picked.Content;
		PickedFileName = picked.Name;

		// The admin may still edit: the suggestion is only a starting point.
		if (string.IsNullOrWhiteSpace(NewName))
			NewName = Suggest(picked.Name);
	}

	private async Task AddAsync()
	{
		// Saving requires picked content; NewName and PickedFileName are passed as they stand.
		if (_picked is null)
		{
			DisplayError(LanguageLocalizer.Instance["DocumentImagePickFirst"], 2);
			return;
		}

		try
		{
			var service = ApplicationServiceProvider.CreatePerCallService<IDocumentImageService>();
			await service.SaveAsync(NewName, PickedFileName, _picked);

			_picked = null;
			NewName = string.Empty;
			PickedFileName = string.Empty;

			await LoadAsync();
		}
		catch (Exception ex)
		{
			DisplayError(LanguageLocalizer.Instance[ex.Message], 2);
		}
	}

	private async Task DeleteAsync(DocumentImageRowVm row)
	{
		// This stays empty unless the delete callback runs and the service reports labels that
		// still use the image.
		IReadOnlyList<string> blocking = [];

		var confirmed = await ConfirmedDeletion.AskAsync(
			string.Format(LanguageLocalizer.Instance["DocumentImageDeleteConfirmFormat"], row.Name),
			async () =>
			{
				var service = ApplicationServiceProvider.CreatePerCallService<IDocumentImageService>();
				blocking = await service.DeleteAsync(row.Id);
			});

		if (!confirmed)
			return;

		// A non-empty list means the image is still in use; the label names are joined with ", "
		// into the error message.
		if (blocking.Count > 0)
		{
			// Nothing was deleted: the labels still referencing it are named.
			DisplayError(string.Format(
				LanguageLocalizer.Instance["DocumentImageStillUsedFormat"],
				string.Join(", ", blocking)), 2);
			return;
		}

		await LoadAsync();
	}

	/// <summary>
	/// Suggested snake_case reference for a picked picture: "Logo Agence.png" →
	/// "logo_agence". Returns empty when no valid reference can be derived.
	/// </summary>
	internal static string Suggest(string? fileName)
	{
		// For "Logo Agence.png", the stem "logo agence" becomes "logo_agence" once the space is
		// replaced.
		var stem = Path.GetFileNameWithoutExtension(fileName ?? string.Empty).ToLowerInvariant();

		var builder = new StringBuilder(stem.Length);
		foreach (var character in stem)
			builder.Append(char.IsLetterOrDigit(character) ? character : '_');

		// Collapse separator runs: "mon--logo" is not a reference.
		var suggestion = builder.ToString().Trim('_');
		// Repeats until no double underscore is left, e.g. "mon__logo" becomes "mon_logo".
		while (suggestion.Contains("__"))
			suggestion = suggestion.Replace("__", "_");

		// One identifier, starting with a letter.
		return suggestion.Length > 0 && char.IsLetter(suggestion[0])
			? suggestion
			: string.Empty;
	}

	private static Bitmap? Decode(byte[]? content)
	{
		// Null or empty content gives no preview, without trying to decode.
		if (content is null || content.Length == 0)
			return null;

		try
		{
			using var stream = new MemoryStream(content);
			return new Bitmap(stream);
		}
		catch (Exception)
		{
			// Any decode failure also yields a null preview, so one bad image does not break the
			// load.
			return null;
		}
	}
}
