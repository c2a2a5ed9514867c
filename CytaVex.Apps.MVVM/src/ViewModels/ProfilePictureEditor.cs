using System.Reactive;
using Avalonia.Media.Imaging;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Files;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.MVVM.ViewModels;

/// <summary>
/// The picture of a sheet (a user's photo, a company's logo): shows the stored one, lets the user
/// pick another, shows it at once and uploads it in the background. The sheet waits for the upload
/// before it saves, then stores <see cref="PictureId"/>. A failed upload keeps the previous id and
/// is shown in an alert.
/// </summary>
public sealed class ProfilePictureEditor : ReactiveObject
{
    private readonly IFilesService _files;
    private Task _upload = Task.CompletedTask;

    public ProfilePictureEditor(IFilesService files)
    {
        _files = files;
        UploadCommand = ReactiveCommand.CreateFromTask(UploadAsync);
    }

    [Reactive] public Bitmap Image { get; private set; }

    [Reactive] public bool IsSet { get; private set; }

    public Guid? PictureId { get; private set; }

    public ReactiveCommand<Unit, Unit> UploadCommand { get; }

    /// <summary>
    /// Shows the stored picture; a missing or unreadable file leaves the sheet without picture.
    /// </summary>
    public async Task LoadAsync(Guid? pictureId)
    {
        PictureId = pictureId;
        Show(null);
        if (pictureId is null) return;
        try
        {
            var file = await _files.GetFile(pictureId.Value);
            if (file?.Content is { Length: > 0 } content)
                Show(new Bitmap(content.ToStream()));
            else
                PictureId = null;
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Picture {PictureId} could not be read", pictureId);
            PictureId = null;
        }
    }

    /// <summary>Completes once the picture picked last is stored.</summary>
    public Task WaitForUploadAsync() => _upload;

    private async Task UploadAsync()
    {
        var picked = await ImagePicker.PickAsync();
        if (picked is null) return;

        Show(new Bitmap(picked.Content.ToStream()));
        // Uploads run one after the other, so the last picture picked is the one kept.
        var previous = _upload;
        _upload = StoreAsync(previous, picked);
    }

    private async Task StoreAsync(Task previous, ImagePicker.PickedImage picked)
    {
        await previous;
        try
        {
            var file = await _files.UploadFile(picked.Name, picked.Content);
            if (file is not null) PictureId = file.Id;
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Picture {Name} could not be uploaded", picked.Name);
            await ViewModelBase.ShowAlertAsync(exception.Message);
        }
    }

    private void Show(Bitmap image)
    {
        Image = image;
        IsSet = image is not null;
    }
}
