/*
 * Drives the edit-document dialog for an existing file record. The constructor shows the record's
 * FileName and ContentType; UploadDocument picks a replacement and stores its path in
 * SelectedFile; CreateDocument copies that file into the same My Documents folder as the add
 * dialog and calls the files service's UpdateAsync with a new record that keeps only the original
 * Id. Every other field of that record comes from the new file, and a fresh FileKey is made. As in
 * the add dialog, both handlers are async void and log any exception to the console.
 */
using Avalonia.Controls;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.Services.Dialog;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Forms;
using cytaVex.Suppliers;
using cytaVex.Suppliers.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.IO;


namespace cytaVex.apps.Module.Suppliers.ViewModels.Overview
{
    public class EditDocumentViewModel:ViewModelBase
    {
        [Reactive]
        public GetSupplierDto Supplier { get; set; }
        [Reactive]
        public Files.File FileDto { get; set; }
        [Reactive]
        public ObservableCollection<Files.File> Files { get; set; }
        [Reactive]
        public Files.File UpdateFileDto { get; set; }
        /// <summary>
        /// Full path of the new copy, written by CreateDocument and sent as the record's Url.
        /// </summary>
        private string filePath;
        [Reactive]
        public string FileName { get; set; }

        [Reactive]
        public string Title { get; set; }
        [Reactive]
        public string Extension { get; set; }
        /// <summary>
        /// Null until a file is picked; CreateDocument without a pick fails in File.OpenRead and
        /// only logs it.
        /// </summary>
        public string? SelectedFile { get; set; }
        public ReactiveCommand<Window, System.Reactive.Unit> EditDocumentCommand { get; }
        public ReactiveCommand<Window, System.Reactive.Unit> CreateDocumentCommand { get; }
        public ReactiveCommand<Window, System.Reactive.Unit> CancelDocumentCommand { get; }
        public ReactiveCommand<Window, System.Reactive.Unit> ScanDocumentCommand { get; }
        /// <summary>
        /// EditDocumentCommand runs UploadDocument, so it opens the picker rather than saving.
        /// getFileDto must not be null: its FileName is read here and its Id later in
        /// CreateDocument.
        /// </summary>
        public EditDocumentViewModel(Files.File getFileDto)
        {
            EditDocumentCommand = ReactiveCommand.Create<Window>(UploadDocument);
            CreateDocumentCommand = ReactiveCommand.Create<Window>(CreateDocument);

            CancelDocumentCommand = ReactiveCommand.Create<Window>(CancelDocument);
            ScanDocumentCommand = ReactiveCommand.Create<Window>(ScanDocument);
            FileDto = getFileDto;
            FileName = getFileDto.FileName;
            // Extension starts as the record's ContentType, which CreateDocument fills with the
            // file extension, so both forms show the same kind of value.
            Extension = getFileDto.ContentType;
            Title = "Edit Document";
        }

        public async void UploadDocument(Window window)
        {
            try
            {
                var openFileDialog = new OpenFileDialog();
                openFileDialog.Filters.Add(new FileDialogFilter
                {
                    Name = "Document Files",
                    Extensions = { "docx", "pdf", "txt" } // Specify the document extensions you want to allow
                });
                // A cancelled or empty result leaves the current name and extension unchanged.
                var filePaths = await openFileDialog.ShowAsync(window);
                if (filePaths != null && filePaths.Length > 0)
                {
                    SelectedFile = filePaths[0];
                    var test = Path.GetFileName(SelectedFile);
                    FileName = test;
                    Extension = Path.GetExtension(FileName);
                    // The lock check only logs; the selection is kept either way.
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
        public async void CreateDocument(Window window)
        {
            try
            {
                // The busy flag is cleared on both exits below.
                ServiceNotifications.Instance.RaiseIsBusyWithTask(true);

                using (var stream = File.OpenRead((string)SelectedFile))
                {
                    var url = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CytaVexcDocuments");
                    if (!Directory.Exists(url))
                    {
                        Directory.CreateDirectory(url);
                    }
                    var filename = Path.GetFileName(SelectedFile);
                    FileName = filename;
                    Extension = Path.GetExtension(FileName);
                    // Same folder as the add dialog. The stored name gets a unique prefix, so no
                    // existing file is overwritten.
                    filePath = Path.Combine(url, $"{Guid.NewGuid()}_{filename}");
                    using (FileStream fileOutput = new(filePath, FileMode.Create))
                    {
                        await stream.CopyToAsync(fileOutput);
                    }
                    var getContentType = Path.GetExtension(SelectedFile);
                    var getLength = stream.Length;
                    var getFilenameWithPath = filePath;
                    var getFileName = Path.GetFileNameWithoutExtension(SelectedFile);
                    var getActualFileName = Path.GetFileName(SelectedFile);
                    var fileKey = Guid.NewGuid().ToString();
                    // Module and ModuleId are not set on this record, unlike the one the add
                    // dialog creates.
                    Files.File updateFileDto = new Files.File()
                    {
                        Id = FileDto.Id,
                        ContentType = getContentType,
                        Length = getLength,
                        Name = getFileName,
                        FileName = getActualFileName,
                        FileKey = fileKey,
                        Url = getFilenameWithPath,
                    };
                    // UpdateFileDto is assigned only after UpdateAsync returns, so on failure it
                    // keeps its previous value; the file at the old record's Url is not removed
                    // here.
                    await ApplicationServiceProvider.FilesService.UpdateAsync(updateFileDto);
                    UpdateFileDto = updateFileDto;
                }

                // The window closes only after the source stream is disposed and the update
                // finished.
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
        /// Same check as the add dialog: an exclusive open whose IOException HRESULT, masked to its
        /// low 16 bits, is 32 or 33 counts as locked; any other IOException gives false, and other
        /// exception types propagate.
        /// </summary>
        private bool IsFileLocked(string filePath)
        {
            try
            {
                using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    // The file is not locked
                    stream.Close();
                }
            }
            catch (IOException ex)
            {
                // Check if the exception is caused by file being locked
                int errorCode = Marshal.GetHRForException(ex) & ((1 << 16) - 1);
                return errorCode == 32 || errorCode == 33; // ERROR_SHARING_VIOLATION or ERROR_LOCK_VIOLATION
            }
            return false;
        }
        /// <summary>
        /// Closes the dialog without saving; FileDto is left as it was.
        /// </summary>
        public void CancelDocument(Window window)
        {
            window.Close();
        }
        public void ScanDocument(Window window)
        {

        }
    }
}
