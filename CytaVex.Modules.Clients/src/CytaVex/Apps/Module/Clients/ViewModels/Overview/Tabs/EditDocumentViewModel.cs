/*
 * Drives the dialog that replaces the stored content of an existing document record. The File
 * given to the constructor supplies the record Id and the initial name and type.
 * EditDocumentCommand opens a picker and keeps the chosen path in SelectedFile.
 * CreateDocumentCommand then copies that file into a folder under My Documents and sends a new
 * File with the same Id to the files service, so a file must be picked first. The top bar pointer
 * commands share a drag flag and a start point to move the window by dragging.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using Abp.Application.Services.Dto;
using Avalonia;
using Avalonia.Controls;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Clients.Dtos;
using cytaVex.Files;
using cytaVex.Files.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Avalonia.Input;
using System.Runtime.InteropServices;
using Avalonia.VisualTree;
using File = cytaVex.Files.File;

namespace cytaVex.apps.Module.Clients.ViewModels.Overview.Tabs;

public class EditDocumentViewModel : ViewModelBase
{
    /// <summary>
    /// Path of the copy written by CreateDocument, which is also stored as the record's Url.
    /// </summary>
    private string filePath;
    /// <summary>
    /// Set on a top bar press and cleared on release. Pointer moves drag the window only while it
    /// is true.
    /// </summary>
    private bool _mouseDownForWindowMoving;
    /// <summary>
    /// Pointer position at the start of the drag, relative to the pressed control.
    /// </summary>
    private PointerPoint _originalPoint;

    private GetClientDto client;
    private File fileDto;

    private ObservableCollection<File> files;
    private File updateFileDto;
    private string fileName;
    private string title;
    private string extension;

    public EditDocumentViewModel(File getFileDto)
    {
        EditDocumentCommand = ReactiveCommand.Create<Window>(UploadDocument);
        CreateDocumentCommand = ReactiveCommand.Create<Window>(CreateDocument);
        CancelDocumentCommand = ReactiveCommand.Create<Window>(CancelDocument);
        ScanDocumentCommand = ReactiveCommand.Create<Window>(ScanDocument);
        TopbarPointerMovedCommand = ReactiveCommand.Create<PointerEventArgs>(TopbarPointerMoved);
        TopbarPointerPressedCommand = ReactiveCommand.Create<PointerPressedEventArgs>(TopbarPointerPressed);
        TopbarPointerReleasedCommand = ReactiveCommand.Create<PointerReleasedEventArgs>(TopbarPointerReleased);

        CloseWindowCommand = ReactiveCommand.Create<Window>(CloseWindow);

        FileDto = getFileDto;
        FileName = getFileDto.FileName;
        // Extension starts as the record's ContentType. After a pick it is replaced by
        // Path.GetExtension, which includes the leading dot, e.g. ".pdf".
        Extension = getFileDto.ContentType;
        Title = "Edit Document";
    }

    [Reactive]
    public GetClientDto Client
    {
        get => client;
        set => this.RaiseAndSetIfChanged(ref client, value);
    }
     
    [Reactive]
    public File FileDto
    {
        get => fileDto;
        set => this.RaiseAndSetIfChanged(ref fileDto, value);
    }

    [Reactive]
    public ObservableCollection<File> Files
    {
        get => files;
        set => this.RaiseAndSetIfChanged(ref files, value);
    }
    [Reactive]
    public File UpdateFileDto
    {
        get => updateFileDto;
        set => this.RaiseAndSetIfChanged(ref updateFileDto, value);
    }

    [Reactive]
    public string FileName
    {
        get => fileName;
        set => this.RaiseAndSetIfChanged(ref fileName, value);
    }

    [Reactive]
    public string Title
    {
        get => title;
        set => this.RaiseAndSetIfChanged(ref title, value);
    }
    [Reactive]
    public string Extension
    {
        get => extension;
        set => this.RaiseAndSetIfChanged(ref extension, value);
    }

    /// <summary>
    /// Full path chosen in the picker. It stays null until a pick succeeds, and CreateDocument
    /// reads from it.
    /// </summary>
    public string SelectedFile { get; set; }
    public ReactiveCommand<Window, Unit> EditDocumentCommand { get; }
    public ReactiveCommand<Window, Unit> CreateDocumentCommand { get; }
    public ReactiveCommand<Window, Unit> CancelDocumentCommand { get; }
    public ReactiveCommand<Window, Unit> ScanDocumentCommand { get; }

    public ReactiveCommand<PointerEventArgs, Unit> TopbarPointerMovedCommand { get; }
    public ReactiveCommand<PointerPressedEventArgs, Unit> TopbarPointerPressedCommand { get; }
    public ReactiveCommand<PointerReleasedEventArgs, Unit> TopbarPointerReleasedCommand { get; }
    public ReactiveCommand<Window, Unit> CloseWindowCommand { get; }

    /// <summary>
    /// Only the first selected path is used. A cancelled dialog returns null or an empty array and
    /// leaves SelectedFile and the shown name unchanged.
    /// </summary>
    private async void UploadDocument(Window window)
    {
        try
        {
            var dialog = new OpenFileDialog();
            dialog.Filters.Add(new FileDialogFilter { Name = "Document Files", Extensions = { "docx", "pdf", "txt" } });
            var result = await dialog.ShowAsync(window);

            if (result != null && result.Length > 0)
            {
                SelectedFile = result[0];
                var fullFilename = Path.GetFileName(SelectedFile);
                FileName = fullFilename;
                Extension = Path.GetExtension(FileName);

                // A locked file is only reported on the console, and the selection is still kept.
                if (IsFileLocked(SelectedFile))
                {
                    Console.WriteLine($"File '{SelectedFile}' is locked by another process.");
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"An error occurred: {ex.Message}");
        }
    }

    /// <summary>
    /// On failure the busy indicator is cleared, the error is printed and the window stays open. If
    /// no file was picked, SelectedFile is null, OpenRead throws, and this failure path runs.
    /// </summary>
    private async void CreateDocument(Window window)
    {
        try
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
            using (var stream = System.IO.File.OpenRead(SelectedFile))
            {
                // My Documents, like the add dialog, so the target does not depend on where the
                // app is installed. The folder is created on first use.
                string parentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                string folderPath = Path.Combine(parentDirectory, "CytaVexcDocuments");

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                var fullFilename = Path.GetFileName(SelectedFile);
                FileName = fullFilename;
                Extension = Path.GetExtension(FileName);
                // The same key goes into the record's FileKey and into the stored name, e.g.
                // "<key>_report.pdf".
                var fileKey = Guid.NewGuid().ToString();
                filePath = Path.Combine(folderPath, fileKey + "_" + fullFilename);

                // The stored name is prefixed with the new file key, so files picked under the
                // same name are kept apart.
                using (var fileOutput = new FileStream(filePath, FileMode.Create))
                {
                    await stream.CopyToAsync(fileOutput);
                }
                // Length is read from the source stream, so the record is built before that
                // stream's block ends. For C:\a\report.pdf this gives ContentType ".pdf", Name
                // "report" and FileName "report.pdf", and the Id is copied from the original
                // record.
                UpdateFileDto = new File()
                {
                    Id = FileDto.Id,
                    ContentType = Path.GetExtension(SelectedFile),
                    Length = stream.Length,
                    Name = Path.GetFileNameWithoutExtension(SelectedFile),
                    FileName = Path.GetFileName(SelectedFile),
                    FileKey = fileKey,
                    Url = filePath,
                };
            }
            // The window closes only after this call returns without an exception.
            var res = await ApplicationServiceProvider.FilesService.UpdateAsync(UpdateFileDto);

            window.Close();
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
        catch (Exception ex)
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
            Console.WriteLine($"An error occurred: {ex.Message}");
        }
    }

    /// <summary>
    /// Tries an exclusive read-write open. If that throws an IOException, only the low 16 bits of
    /// its HRESULT are compared, so an HRESULT ending in 0x0020 masks to 32 and counts as locked. A
    /// missing file is also an IOException but masks to neither value and returns false. Non-IO
    /// exceptions, such as access denied, propagate to UploadDocument's catch.
    /// </summary>
    private static bool IsFileLocked(string filePath)
    {
        try
        {
            using (var stream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                stream.Close();
            }
        }
        catch (IOException ex)
        {
            int errorCode = Marshal.GetHRForException(ex) & 0xFFFF;
            return errorCode == 32 || errorCode == 33;
        }

        return false;
    }

    public void CancelDocument(Window window)
    {
        window.Close();
    }

    public void ScanDocument(Window window)
    {
    }

    #region Top bar methods

    /// <summary>
    /// Moves the window by the pointer's offset from the press point, with both points in the
    /// pressed control's coordinates. Because the control moves with the window, each event adds
    /// only the movement since the last update. For example, a start of (10,5) and a current point
    /// of (14,3) shift the window by (+4,-2), and the int casts truncate fractions.
    /// </summary>
    private void TopbarPointerMoved(PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving) return;

        var posPoint = e.GetCurrentPoint((Visual)e.Source);

        if (((Control)e.Source).GetVisualRoot() is Window window)
        {
            window.Position =
                new PixelPoint(window.Position.X +
                               (int)(posPoint.Position.X - _originalPoint.Position.X),
                    window.Position.Y + (int)(posPoint.Position.Y - _originalPoint.Position.Y));
        }
    }

    /// <summary>
    /// Ends the drag, so later moves are ignored until the next press.
    /// </summary>
    private void TopbarPointerReleased(PointerReleasedEventArgs e)
    {
        _mouseDownForWindowMoving = false;
    }

    /// <summary>
    /// A drag starts only when the control's root is a window that is neither maximized nor full
    /// screen, so windows in those states are never moved.
    /// </summary>
    private void TopbarPointerPressed(PointerPressedEventArgs e)
    {
        if (((Control)e.Source).GetVisualRoot() is Window w
            && w.WindowState != WindowState.Maximized
            && w.WindowState != WindowState.FullScreen)
        {
            _mouseDownForWindowMoving = true;
            _originalPoint = e.GetCurrentPoint((Visual)e.Source);
        }
    }

    /// <summary>
    /// Closes the dialog without saving, the same as CancelDocument.
    /// </summary>
    private void CloseWindow(Window window)
    {
        window.Close();
    }

    #endregion
}
