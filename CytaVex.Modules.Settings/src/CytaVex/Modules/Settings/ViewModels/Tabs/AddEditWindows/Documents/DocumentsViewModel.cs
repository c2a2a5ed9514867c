/*
 * Lets a user pick a document, copies it into a CytaVexcDocuments folder under My Documents, and
 * then records it through the files service. UploadDocument does the copy at once and leaves a
 * description of the copy in CreateFileDto. CreateDocument later sends that object to
 * FilesService.CreateAsync and closes the window, so Upload must run before Create. Each command
 * takes the hosting window as its parameter, either to own the dialog or to be closed. Errors in
 * both steps are caught and written to the console, and the window stays open after a failure.
 */
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Files;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Threading.Tasks;
using File = cytaVex.Files.File;

namespace cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.Documents
{
    public class DocumentsViewModel : ViewModelBase
    {


        /// <summary>
        /// Filled by UploadDocument and read by CreateDocument; it stays null until a file has been
        /// uploaded.
        /// </summary>
        [Reactive]
        public File CreateFileDto { get; set; }

        [Reactive]
        public ObservableCollection<File> FileList { get; set; }

        public ReactiveCommand<Window, Unit> UploadDocumentCommand { get; }
        public ReactiveCommand<Window, Unit> CreateDocumentCommand { get; }
        public ReactiveCommand<Window, Unit> CancelDocumentCommand { get; }
        public ReactiveCommand<Window, Unit> ScanDocumentCommand { get; }

        public DocumentsViewModel()
        {
            UploadDocumentCommand = ReactiveCommand.Create<Window>(UploadDocument);
            CreateDocumentCommand = ReactiveCommand.Create<Window>(CreateDocument);
            CancelDocumentCommand = ReactiveCommand.Create<Window>(CancelDocument);
            ScanDocumentCommand = ReactiveCommand.Create<Window>(ScanDocument);
            GetAllDocuments();

        }

        public async Task GetAllDocuments()
        {
          
        }

        /// <summary>
        /// async void so it can be bound through ReactiveCommand.Create; nothing awaits it, so
        /// every exception must be caught inside.
        /// </summary>
        public async void UploadDocument(Window window)
        {
           
            try
            {
                // Show file selection dialog
                var openFileDialog = new OpenFileDialog
                {
                    Filters =
                    {
                        new FileDialogFilter { Name = "Document Files", Extensions = { "docx", "pdf", "txt" } }
                    }
                };

                var result = await openFileDialog.ShowAsync(window);

                // A cancelled dialog yields null or an empty array, so nothing is copied and no
                // audit entry is written.
                if (result != null && result.Length > 0)
                {
                    // Only the first selected path is used.
                    var selectedFile = result[0];
                    // Check if file is locked

                    if (IsFileLocked(selectedFile))
                    {
                        Console.WriteLine($"File '{selectedFile}' is locked by another process.");
                        return;
                    }

                    // The source stays open until the DTO is built, so stream.Length below still
                    // gives the size of the selected file.
                    using (var stream = System.IO.File.OpenRead(selectedFile))
                    {
                        // save in a pc folder

                        string Fileppath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CytaVexcDocuments");

                        if (!Directory.Exists(Fileppath))
                        {
                            Directory.CreateDirectory(Fileppath);
                        }

                        // Path to save the file
                        var fileName = Path.GetFileName(selectedFile);
                        // Prefixes the original file name with a unique id, so uploads with the
                        // same name each keep their own copy.
                        string filePath = Path.Combine(Fileppath, Guid.NewGuid().ToString("N") + "_" + fileName);


                        // FileMode.Create would overwrite a file of the same name, but the random
                        // prefix keeps each copy's path distinct.
                        using (var fileOutput = new FileStream(filePath, FileMode.Create))
                        {
                            await stream.CopyToAsync(fileOutput);
                        }

                        // Create a FileDto with the uploaded file info
                        var file = CreateFileDto = new File
                        {
                            ContentType = Path.GetExtension(selectedFile),
                            Length = stream.Length,
                            Name = Path.GetFileNameWithoutExtension(selectedFile),
                            FileName = Path.GetFileName(selectedFile),
                            FileKey = Guid.NewGuid().ToString(),
                            Url = filePath,
                        };

                    }
                    // Reached only after a file was picked, passed the lock check and was copied;
                    // a locked file or an exception above skips the audit entry.
                    ApplicationServiceProvider.UserAppService.SaveAuditLogs("Upload Documnet", "Document.Document.Service");


                }
            }
            catch (Exception ex)
            {
                // Handle exceptions, such as access denied or file not found
                Console.WriteLine($"An error occurred: {ex.Message}");
            }
        }

        public async void CreateDocument(Window window)
        {
            try
            {
                // The busy flag is raised before the service call and lowered on both the success
                // path and in the catch, so the indicator is cleared either way.
                ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
                // Calls a service to store file details in the database
                var file = await ApplicationServiceProvider.FilesService.CreateAsync(CreateFileDto);


                // The window closes only when CreateAsync returns; on an exception it stays open
                // and CreateFileDto is kept as it was.
                window.Close();

                ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
            }
            catch (Exception ex)
            {
                ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
                // Handle exceptions, such as network errors and server errors
                Console.WriteLine($"An error occurred: {ex.Message}");
            }


        }

        /// <summary>
        /// Opens the file for read-write with FileShare.None, which fails while any other handle is
        /// open. It returns true only for an IOException whose low error code is 32 or 33. Success
        /// or any other IOException returns false.
        /// </summary>
        private bool IsFileLocked(string filePath)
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
                // Masking with (1 << 16) - 1, which is 0xFFFF, keeps the low 16 bits of the
                // HRESULT; for example 0x80070020 & 0xFFFF gives 0x20, which is 32.
                var errorCode = System.Runtime.InteropServices.Marshal.GetHRForException(ex) & ((1 << 16) - 1);
                return errorCode == 32 || errorCode == 33;
            }
            catch (UnauthorizedAccessException)
            {
                // No write permission; reading may still work, so do not treat it as locked.
                return false;
            }

            return false;
        }

        /// <summary>
        /// Closes without creating a record; a file already copied by UploadDocument remains in the
        /// folder.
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
