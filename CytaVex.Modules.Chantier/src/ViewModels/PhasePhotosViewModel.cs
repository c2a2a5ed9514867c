/*
 * Lists, adds and deletes the pictures of one phase, found by the context's phase id and titled
 * with its phase name. Loading, adding and deleting all go through the photo service and then end
 * in ReloadAsync, which rebuilds the whole list from the service with image content and decodes
 * each picture for display. Failures on any of these paths land in Fail, which fills Error for the
 * view.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// The photos attached to a construction phase: importing several pictures
/// at once with a capture date and a caption.
/// </summary>
public class PhasePhotosViewModel : LazyLoadedViewModelBase
{
    private readonly IPhasePhotoService _photos;
    private readonly PhasePhotosContext _context;

    public PhasePhotosViewModel(IPhasePhotoService photos, PhasePhotosContext context)
    {
        _photos = photos;
        _context = context;

        AddCommand = ReactiveCommand.CreateFromTask(AddAsync);
        DeleteCommand = ReactiveCommand.CreateFromTask<PhasePhotoRow>(DeleteAsync);
        CloseCommand = ReactiveCommand.Create(
            () => SlidingContentService.Instance.CloseSlidingContent<PhasePhotosViewModel>());

        BeginLoading();
    }

    /// <summary>
    /// The localized format receives the phase name as its first argument.
    /// </summary>
    public string EditorTitle => string.Format(
        LanguageLocalizer.Instance["PhasePhotosTitleFormat"], _context.PhaseName);

    public ObservableCollection<PhasePhotoRow> Photos { get; } = new();

    /// <summary>
    /// Computed from the collection, so ReloadAsync raises its change by hand once the list has
    /// been rebuilt.
    /// </summary>
    public bool HasPhotos => Photos.Count > 0;

    /// <summary>Pre-filled with today's date; falls back to today when
    /// cleared.</summary>
    [Reactive] public DateTime? TakenOn { get; set; } = DateTime.Today;

    [Reactive] public string Caption { get; set; } = string.Empty;

    [Reactive] public string Error { get; set; } = string.Empty;

    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<Unit, Unit> AddCommand { get; }

    public ReactiveCommand<PhasePhotoRow, Unit> DeleteCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override Task OnLoadAsync() => ReloadAsync();

    private async Task ReloadAsync()
    {
        try
        {
            // Cleared first so that a successful reload hides a message left by an earlier
            // failure.
            Error = string.Empty;
            // withContent: true asks for the image bytes that Decode turns into bitmaps.
            var photos = await _photos.GetForPhaseAsync(_context.PhaseId, withContent: true);
            // Cleared only after the fetch returns, so a failing fetch leaves the previous rows in
            // place.
            Photos.Clear();
            foreach (var photo in photos)
            {
                Photos.Add(new PhasePhotoRow(photo, Decode(photo.Content)));
            }
        }
        catch (Exception ex)
        {
            Fail(ex);
        }

        // Outside the try, so the view is told to re-read HasPhotos even when loading failed.
        this.RaisePropertyChanged(nameof(HasPhotos));
    }

    /// <summary>
    /// Returns null for null, empty or undecodable bytes, so one bad picture yields a row without
    /// an image instead of aborting the whole reload.
    /// </summary>
    private static Bitmap? Decode(byte[]? content)
    {
        if (content is null || content.Length <= 0)
        {
            return null;
        }

        try
        {
            using var stream = new MemoryStream(content);
            return new Bitmap(stream);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Several pictures at once; each one gets the same capture date and
    /// caption.
    /// </summary>
    private async Task AddAsync()
    {
        // Only a classic desktop lifetime offers a main window with a storage provider; under any
        // other lifetime the command silently does nothing.
        if (Avalonia.Application.Current?.ApplicationLifetime
            is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }

        var provider = lifetime.MainWindow?.StorageProvider;
        if (provider is null)
        {
            return;
        }

        try
        {
            Error = string.Empty;

            // A cancelled picker gives an empty list, so the loop is skipped and the caption is
            // kept.
            var picked = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = LanguageLocalizer.Instance["PhasePhotoPick"],
                AllowMultiple = true,
                FileTypeFilter = new[] { FilePickerFileTypes.ImageAll },
            });

            foreach (var file in picked)
            {
                // Each file is read fully into memory because the service takes the content as a
                // byte array.
                await using var stream = await file.OpenReadAsync();
                await using var buffer = new MemoryStream();
                await stream.CopyToAsync(buffer);

                // Every file of the batch gets the same date and caption; a caption "  Façade  "
                // is sent as "Façade", a blank one as null, and a cleared date becomes today.
                await _photos.AddAsync(
                    _context.PhaseId,
                    file.Name,
                    buffer.ToArray(),
                    TakenOn ?? DateTime.Today,
                    string.IsNullOrWhiteSpace(Caption) ? null : Caption.Trim());
            }

            // The caption is reset only when something was picked; the chosen date stays for the
            // next batch.
            if (picked.Count > 0)
            {
                Caption = string.Empty;
                await ReloadAsync();
            }
        }
        catch (Exception ex)
        {
            // An exception on any file skips the remaining files and the reload; files already
            // sent stay added.
            Fail(ex);
        }
    }

    private async Task DeleteAsync(PhasePhotoRow? row)
    {
        if (row is null)
        {
            return;
        }

        try
        {
            // The delete call is handed to the confirmation helper as a delegate, with a question
            // naming the file.
            var confirmed = await ConfirmedDeletion.AskAsync(
                string.Format(LanguageLocalizer.Instance["DeletePhasePhotoConfirmFormat"], row.Dto.FileName),
                () => _photos.DeleteAsync(row.Dto.Id));

            // A declined confirmation leaves the list as it is, without a reload.
            if (!confirmed)
            {
                return;
            }

            await ReloadAsync();
        }
        catch (Exception ex)
        {
            Fail(ex);
        }
    }

    private void Fail(Exception exception)
    {
        // The exception message is used as a localization key, so service errors show translated.
        Error = LanguageLocalizer.Instance[exception.Message];
        // HasError is computed from Error, so its change is raised by hand.
        this.RaisePropertyChanged(nameof(HasError));
    }
}
