/*
 * Drives the add-document dialog for a supplier in two steps. UploadDocument lets the user pick a
 * file and records its path, name and extension in selectedFile, FileName and Extension.
 * CreateDocument then copies that file into a folder under My Documents, builds a Files.File
 * record for the copy tagged with the supplier module and the supplier's Id, and sends it to the
 * files service before closing the window. The steps share state only through selectedFile, so a
 * pick must come first. Both handlers are async void and catch every exception, writing the
 * message to the console instead of surfacing it.
 */
using Avalonia.Controls;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Forms;
using cytaVex.Suppliers;
using cytaVex.Suppliers.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json;
using static System.Net.Mime.MediaTypeNames;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;


namespace cytaVex.apps.Module.Suppliers.ViewModels.Overview
{
    public class AddDocumentViewModel:ViewModelBase
    {

        [Reactive]

        public Supplier Supplier { get; set; }
        [Reactive]
        public ObservableCollection<Files.File> Files { get; set; }
        [Reactive]
        public Files.File CreateFileDto { get; set; }

        /// <summary>
        /// Full path of the copy written by CreateDocument; the same value is stored as the
        /// record's Url.
        /// </summary>
        private string filePath;
        [Reactive]
        public string FileName { get; set; }
 
        [Reactive]
        public string Title { get; set; }
        [Reactive]
        public string Extension { get; set; }
        /// <summary>
        /// Path picked in the dialog; stays null until a pick, and CreateDocument then fails in
        /// File.OpenRead and only logs it.
        /// </summary>
        public string? selectedFile { get; set; }
        public ReactiveCommand<Window, System.Reactive.Unit> UploadDocumentCommand { get; }
        public ReactiveCommand<Window, System.Reactive.Unit> EditSupplierDocumentCommand { get; }
        public ReactiveCommand<Window, System.Reactive.Unit> CreateDocumentCommand { get; }
        public ReactiveCommand<Window, System.Reactive.Unit> CancelDocumentCommand { get; }
        public ReactiveCommand<Window, System.Reactive.Unit> ScanDocumentCommand { get; }

        /// <summary>
        /// Both UploadDocumentCommand and EditSupplierDocumentCommand run UploadDocument.
        /// ReactiveCommand.Create runs the handler synchronously, and since the handlers are async
        /// void, each command completes at the first await, before the dialog or the copy has
        /// finished. Files and CreateFileDto stay null until CreateDocument sets the latter.
        /// </summary>
        public  AddDocumentViewModel(Supplier getSupplier)
        {
            UploadDocumentCommand = ReactiveCommand.Create<Window>(UploadDocument);
            EditSupplierDocumentCommand = ReactiveCommand.Create<Window>(UploadDocument);
            CreateDocumentCommand = ReactiveCommand.Create<Window>(CreateDocument);

            CancelDocumentCommand = ReactiveCommand.Create<Window>(CancelDocument);
            ScanDocumentCommand = ReactiveCommand.Create<Window>(ScanDocument);
            Supplier = getSupplier;
            Title = "Upload Document";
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
                // A cancelled or empty result leaves every field unchanged because of the check
                // below.
                var filePaths = await openFileDialog.ShowAsync(window);
                if (filePaths != null && filePaths.Length > 0)
                {
                    // Only the first path is kept; for "C:\Docs\report.pdf", FileName becomes
                    // "report.pdf" and Extension ".pdf" with its leading dot.
                    selectedFile = filePaths[0];
                    var test = Path.GetFileName(selectedFile);
                    FileName = test;
                    Extension = Path.GetExtension(FileName);
                    // The lock check only logs; the file stays selected and CreateDocument will
                    // still try to read it.
                    if (IsFileLocked(selectedFile))
                    {
                        Console.WriteLine($"File '{selectedFile}' is locked by another process.");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred: {ex.Message}");
            }
        }
        public async void CreateDocument( Window window)
        {
            try
            {
                // The busy flag is cleared on both the success path and the catch path, so a
                // failure does not leave it raised.
                ServiceNotifications.Instance.RaiseIsBusyWithTask(true);

                // The source stream stays open until the record is built, so its Length still
                // gives the size of the file that was copied.
                using (var stream = File.OpenRead((string)selectedFile))
                {
                    // The shared folder sits in My Documents, so it does not depend on where the
                    // app is installed, and is created on first use.
                    var url = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CytaVexcDocuments");
                    if (!Directory.Exists(url))
                    {
                        Directory.CreateDirectory(url);
                    }
                    var filename = Path.GetFileName(selectedFile);
                    FileName = filename;
                    Extension = Path.GetExtension(FileName);
                    // "N" gives 32 hex digits without hyphens, so "report.pdf" is stored as those
                    // digits, an underscore, then "report.pdf".
                    filePath = Path.Combine(url, Guid.NewGuid().ToString("N") + "_" + filename);
                    // The stored name gets a unique prefix, so a file of the same name already in
                    // the folder is not overwritten.
                    using (FileStream fileOutput = new(filePath, FileMode.Create))
                    {
                        await stream.CopyToAsync(fileOutput);
                    }
                    // ContentType receives the extension such as ".pdf", Name "report" and
                    // FileName "report.pdf"; FileKey is a second, hyphenated GUID unrelated to the
                    // prefix in the stored name.
                    var getContentType = Path.GetExtension(selectedFile);
                    var getLength = stream.Length;
                    var getFilenameWithPath = filePath;
                    var getFileName = Path.GetFileNameWithoutExtension(selectedFile);
                    var getActualFileName = Path.GetFileName(selectedFile);
                    var fileKey = Guid.NewGuid().ToString();
                    Files.File createFileDto = new Files.File()
                    {
                        ContentType = getContentType,
                        Length = getLength,
                        Name = getFileName,
                        FileName = getActualFileName,
                        FileKey = fileKey,
                        Url = getFilenameWithPath,
                        Module = Enums.Module.Supplier,
                        ModuleId = Supplier.Id,
                    };
                    CreateFileDto = createFileDto;
                }

                // The record is sent only after the copy succeeded; if this call throws, the
                // copied file stays in the folder and the window stays open. The returned result
                // is not read.
                var test = await ApplicationServiceProvider.FilesService.CreateAsync(CreateFileDto);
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
        /// Tries an exclusive read-write open. Only IOException is caught; any other exception
        /// reaches the caller's catch. The low 16 bits of the HRESULT give the Win32 code, so
        /// 0x80070020 masks to 32 and counts as locked, while any other IOException returns false.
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
        /// Closes the dialog without copying or saving anything.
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
