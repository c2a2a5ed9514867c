/*
 * View model for a dialog that attaches a document to a client. UploadDocument lets the user pick
 * a docx, pdf or txt file and copies it into a folder under the user's Documents. It skips files
 * another process holds open, and it fills CreateFileDto with metadata linked to the client's Id.
 * CreateDocument passes that DTO to the files service and then closes the window, raising the busy
 * flag around the call. CreateFileDto is set only by UploadDocument, so CreateDocument sends
 * whatever the last upload stored, which is null if none has run. The topbar pointer commands
 * share the two drag fields, so that press, move and release together drag the window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Clients.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using File = cytaVex.Files.File;


namespace cytaVex.apps.Module.Clients.ViewModels.Overview.Tabs;

public class AddDocumentViewModel : ViewModelBase
{
    /// <summary>
    /// The client is kept so that its Id can be stamped as ModuleId on every uploaded file.
    /// </summary>
    public AddDocumentViewModel(GetClientDto getClient)
    {
        //Commands
        UploadDocumentCommand = ReactiveCommand.Create<Window>(UploadDocument);
        CreateDocumentCommand = ReactiveCommand.Create<Window>(CreateDocument);
        CancelDocumentCommand = ReactiveCommand.Create<Window>(CancelDocument);
        ScanDocumentCommand = ReactiveCommand.Create<Window>(ScanDocument);

        TopbarPointerMovedCommand = ReactiveCommand.Create<PointerEventArgs>(TopbarPointerMoved);
        TopbarPointerPressedCommand = ReactiveCommand.Create<PointerPressedEventArgs>(TopbarPointerPressed);
        TopbarPointerReleasedCommand = ReactiveCommand.Create<PointerReleasedEventArgs>(TopbarPointerReleased);
        CloseWindowCommand = ReactiveCommand.Create<Window>(CloseWindow);
        
        Client = getClient;
        
    }

    #region Properties

    [Reactive]
    public GetClientDto Client { get; set; }
    [Reactive]
    public File CreateFileDto { get; set; }
    #endregion

    #region Commands

    public ReactiveCommand<Window, Unit> UploadDocumentCommand { get; }
    public ReactiveCommand<Window, Unit> CreateDocumentCommand { get; }
    public ReactiveCommand<Window, Unit> CancelDocumentCommand { get; }
    public ReactiveCommand<Window, Unit> ScanDocumentCommand { get; }
    public ReactiveCommand<PointerEventArgs, Unit> TopbarPointerMovedCommand { get; }
    public ReactiveCommand<PointerPressedEventArgs, Unit> TopbarPointerPressedCommand { get; }
    public ReactiveCommand<PointerReleasedEventArgs, Unit> TopbarPointerReleasedCommand { get; }
    public ReactiveCommand<Window, Unit> CloseWindowCommand { get; }

    /// <summary>
    /// The whole body is wrapped in try/catch because async void leaves a caller no way to observe
    /// failures. The audit log is written when the dialog is cancelled or the upload succeeds, but
    /// not when a locked file causes the early return.
    /// </summary>
    public async void UploadDocument(Window window)
    {
        try
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filters.Add(new FileDialogFilter()
                { Name = "Document Files", Extensions = new List<string>() { "docx", "pdf", "txt" } });
            var result = await openFileDialog.ShowAsync(window);


            // A null or empty result means the dialog was dismissed, and only the first selected
            // path is used.
            if (result != null && result.Length > 0)
            {
                var selectedFile = result[0];

                // Verify if the file is accessible (not locked)
                if (IsFileLocked(selectedFile))
                {
                    Console.WriteLine($"File '{selectedFile}' is locked by another process.");
                    return;
                }

                // Open the file for reading
                using (var stream = System.IO.File.OpenRead(selectedFile))
                {
                    var appDocucumentFolderPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                        "CytaVexcDocuments");

                    if (!Directory.Exists(appDocucumentFolderPath))
                    {
                        Directory.CreateDirectory(appDocucumentFolderPath);
                    }

                    // The GUID prefix keeps two uploads of, say, report.pdf from sharing a path,
                    // where FileMode.Create would overwrite the earlier copy.
                    var fileName = Guid.NewGuid().ToString() + "_" + Path.GetFileName(selectedFile);
                    var filePath = Path.Combine(appDocucumentFolderPath, fileName);

                    using (var fileOutput = new FileStream(filePath, FileMode.Create))
                    {
                        await stream.CopyToAsync(fileOutput);
                    }

                    // ContentType holds the extension with its dot, such as ".pdf", not a MIME
                    // type. FileKey is a fresh GUID unrelated to the one in the stored file name,
                    // and Url points at the local copy.
                    var file = new File()
                    {
                        ContentType = Path.GetExtension(selectedFile),
                        Length = stream.Length,
                        Name = Path.GetFileNameWithoutExtension(selectedFile),
                        FileName = Path.GetFileName(selectedFile),
                        FileKey = Guid.NewGuid().ToString(),
                        Url = filePath,
                        Module = Enums.Module.Clients,
                        ModuleId = Client.Id
                    };

                    CreateFileDto = file;
                }
            }

            //user actions
            ApplicationServiceProvider.UserAppService.SaveAuditLogs("Upload Document",
                "Document.Document.Service");
        }
        catch (Exception ex)
        {
            Console.WriteLine("An error occurred: " + ex.Message);
        }
    }

    public async void CreateDocument(Window window)
    {
        try
        {
            // The busy flag is cleared on both the success path and in the catch, so a failing
            // CreateAsync does not leave it raised. The window closes only after CreateAsync
            // completes.
            ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
            
            
            //documents only
            var saveFile = await ApplicationServiceProvider.FilesService.CreateAsync(CreateFileDto);

            window.Close();
            
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);

        }
        catch (Exception ex)
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
            Console.WriteLine("An error occurred: " + ex.Message);
        }
    }

    /// <summary>
    /// Opening with FileShare.None succeeds only if no other handle is open on the file. It returns
    /// true only for a sharing or lock violation, so any other IOException counts as not locked.
    /// Non-IO exceptions reach UploadDocument's catch.
    /// </summary>
    private bool IsFileLocked(string filePath)
    {
        try
        {
            using (var stream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                stream.Close();
            }
        }
        catch (IOException ex)
        {
            // The low 16 bits of the HRESULT carry the Win32 error code. For example, 0x80070020
            // masks to 0x20, which is 32.
            var errorCode = Marshal.GetHRForException(ex) & ((1 << 16) - 1);
            return errorCode == 32 || errorCode == 33; // ERROR_SHARING_VIOLATION / ERROR_LOCK_VIOLATION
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

    #endregion

    #region Private Methods

    /// <summary>
    /// These fields are shared by the three topbar handlers: the press sets them, a move reads
    /// them, and a release clears the flag.
    /// </summary>
    bool _mouseDownForWindowMoving = false;
    PointerPoint _originalPoint;

    private void TopbarPointerMoved(PointerEventArgs e)
    {
        if (_mouseDownForWindowMoving)
        {
            PointerPoint currentPoint = e.GetCurrentPoint((Control)e.Source);
            Avalonia.Controls.Window window = ((Control)e.Source).GetVisualRoot() as Avalonia.Controls.Window;
            if (window != null)
            {
                // Both points are relative to the source control, which moves with the window, so
                // each event shifts the window by the pointer's offset from the press point. A
                // press at (10,5) followed by a move to (14,7) shifts the window by (4,2), with
                // fractions truncated by the int casts.
                window.Position = new PixelPoint(window.Position.X + (int)(currentPoint.Position.X - _originalPoint.Position.X), window.Position.Y + (int)(currentPoint.Position.Y - _originalPoint.Position.Y));
            }
        }
    }

    private void TopbarPointerReleased(PointerReleasedEventArgs e)
    {
        // The flag is cleared on every release, even when the press never armed a drag.
        _mouseDownForWindowMoving = false;
    }

    private void TopbarPointerPressed(PointerPressedEventArgs e)
    {
        Avalonia.Controls.Window window = ((Control)e.Source).GetVisualRoot() as Avalonia.Controls.Window;
        // A maximized or fullscreen window cannot be dragged, so the drag is never armed in those
        // states.
        if (window != null && window.WindowState != WindowState.Maximized && window.WindowState != WindowState.FullScreen)
        {
            _mouseDownForWindowMoving = true;
            _originalPoint = e.GetCurrentPoint((Control)e.Source);
        }
    }

    private void CloseWindow(Window window)
    {
        window.Close();
    }

    #endregion
}
