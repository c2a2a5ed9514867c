/*
 * Shows one user's details and profile picture. The picture is fetched through IFilesService when
 * lazy loading runs. Uploading shows the chosen image at once, then saves it in a background task.
 * That task stores the new file id on the user and deletes the old file. _uploadPfpProcessTask
 * makes each new upload wait for the previous background task first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Files;
using CytaVex.Users.Dto;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.User;

public class UserViewModel : LazyLoadedViewModelBase
{
    private readonly IFilesService _filesService;

    /// <summary>
    /// Holds the latest background upload. It is awaited before another starts so that saves and
    /// deletions of older pictures don't overlap.
    /// </summary>
    private Task? _uploadPfpProcessTask = null;

    [Reactive] public UserDto SelectedUser { get; set; }

    [Reactive] public bool IsUserProfileImageSet { get; set; }

    [Reactive] public Bitmap? UserProfileImage { get; set; }

    public UserViewModel(IFilesService filesService, UserDto userDto)
    {
        _filesService = filesService;
        SelectedUser = userDto;

        // Keeps IsUserProfileImageSet in step with the bitmap. WhenAnyValue also emits the current
        // value on subscribing, so the flag is set from the start.
        this.WhenAnyValue(x => x.UserProfileImage)
            .Subscribe(_ => { IsUserProfileImageSet = UserProfileImage is not null; });
        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        if (SelectedUser.ProfilePictureId is not null) await LoadProfilePictureAsync();
    }

    public ReactiveCommand<Unit,Unit> UploadProfilePictureCommand => ReactiveCommand.CreateFromTask(_uploadProfilePicture);

    private async Task _uploadProfilePicture()
    {
        var openFileOptions = new FilePickerOpenOptions
        {
            AllowMultiple = false, FileTypeFilter = new[]
            {
                new FilePickerFileType("Image files (*.png, *.jpg, *.jpeg)")
                {
                    Patterns = new[] { "*.png", "*.jpg", "*.jpeg" }
                },
            }
        };

        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
            return;

        var storageFiles = TopLevel.GetTopLevel(lifetime.MainWindow)!.StorageProvider;
        var selectedFiles = await storageFiles.OpenFilePickerAsync(openFileOptions);

        // AllowMultiple is false, so at most one file comes back. Cancelling the picker gives none
        // and ends the command.
        var pickedFile = selectedFiles.FirstOrDefault();
        if (pickedFile is null) return;
        
        var filePath = pickedFile.Path.LocalPath;

        // This stream only feeds the preview and is disposed when the method returns. That is why
        // the background task opens the file again.
        await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        UserProfileImage = new Bitmap(stream);
        
        if(_uploadPfpProcessTask is not null) await _uploadPfpProcessTask;
        _uploadPfpProcessTask = Task.Run(async () =>
        {
            try
            {
                await using var toWriteStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // The old id is captured before saving, so that file can be deleted once the new
                // id is stored.
                var previousPfpId = SelectedUser?.ProfilePictureId;
                var savedId = await SavePfpToDb(Uri.UnescapeDataString(pickedFile.Name), toWriteStream);
                if (savedId is not null)
                {
                    // The property is set on the UI thread because this code runs on the thread
                    // pool.
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        SelectedUser.ProfilePictureId = savedId;
                    });
                    // The old file is deleted only after the new one is saved and recorded. A null
                    // id from the upload keeps the current picture id.
                    if (previousPfpId is not null) await DeletePreviousPfp(previousPfpId.Value);
                }
                else return;
            }
            catch (Exception ex)
            {
                // Any failure in the save or the deletion is shown as an alert on the UI thread
                // instead of leaving the background task.
                await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime2) return;
                    await new AlertWindow { DataContext = new AlertWindowViewModel(ex.Message) }.ShowDialog(lifetime2.MainWindow!);
                });
            }
        });
    }

    private async Task<Guid?> SavePfpToDb(string fileName, Stream fileStream)
    {
        // The whole file is read into memory before uploading.
        var fileBytes = await fileStream.ToByteArrayAsync();
        var result = await _filesService.UploadFile(fileName, fileBytes);
        return result?.Id;
    }

    private async Task DeletePreviousPfp(Guid id)
    {
        await _filesService.DeleteFile(id);
    }

    private async Task LoadProfilePictureAsync()
    {
        if (SelectedUser?.ProfilePictureId is null) return;
        try
        {
            var file = await _filesService.GetFile((Guid)SelectedUser?.ProfilePictureId!);
            // A missing file is turned into an exception so it takes the same path as a failed
            // fetch.
            if (file is null) throw new Exception();
            UserProfileImage = new Bitmap(file.Content.ToStream());
        }
        catch (Exception)
        {
            // On any failure the user's picture id is cleared, so no image is shown.
            SelectedUser.ProfilePictureId = null;
        }
    }

    public ReactiveCommand<Unit, Unit> CloseCommand =>
        ReactiveCommand.Create(() =>
            {
                // Closes the sliding panel with a null result.
                SlidingContentService.Instance.CloseSlidingContent<UserAddEditViewModel>(null);
            });
}
