/*
 * Edits an existing file record. It starts from the passed-in File, lets the user pick a
 * replacement document, then copies that document into My Documents\CytaVexcDocuments and sends an
 * updated File to FilesService.UpdateAsync. Picking, through UploadDocument bound to
 * EditDocumentCommand, only stores the path in SelectedFile and refreshes FileName and Extension.
 * The copy and the update both happen in CreateDocument, so CreateDocument needs an earlier
 * successful pick. The new record keeps the Id of the edited one, and errors are caught and
 * printed to the console.
 */
using Avalonia.Controls;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Files;
using cytaVex.Suppliers.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Runtime.InteropServices;
using File = cytaVex.Files.File;

namespace cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.Documents
{
    public class EditDocumentViewModel : ViewModelBase
    {

     
        /// <summary>
        /// Path of the copied file; set in CreateDocument and used as the Url of the update.
        /// </summary>
        private string filePath;

        [Reactive]
        public GetSupplierDto Supplier { get; set; }

        /// <summary>
        /// The record being edited; its Id is carried into UpdateFileDto.
        /// </summary>
        [Reactive]
        public File FileDto { get; set; }

        [Reactive]
        public ObservableCollection<File> Files { get; set; }

        [Reactive]
        public File UpdateFileDto { get; set; }

        [Reactive]
        public string FileName { get; set; }

        [Reactive]
        public string Title { get; set; }

        [Reactive]
        public string Extension { get; set; }

        /// <summary>
        /// Full path chosen in the dialog; it is null until UploadDocument picks a file, and
        /// CreateDocument reads it.
        /// </summary>
        [Reactive]
        public string SelectedFile { get; set; }


        public ReactiveCommand<Window, Unit> EditDocumentCommand { get; }
        public ReactiveCommand<Window, Unit> CreateDocumentCommand { get; }
        public ReactiveCommand<Window, Unit> CancelDocumentCommand { get; }
        public ReactiveCommand<Window, Unit> ScanDocumentCommand { get; }

        /// <summary>
        /// getFileDto must not be null, because its FileName and ContentType are read here to fill
        /// the displayed values.
        /// </summary>
        public EditDocumentViewModel(File getFileDto)
        {
            // EditDocumentCommand runs UploadDocument, which only selects a file and copies
            // nothing.
            EditDocumentCommand = ReactiveCommand.Create<Window>(UploadDocument);
            CreateDocumentCommand = ReactiveCommand.Create<Window>(CreateDocument);
            CancelDocumentCommand = ReactiveCommand.Create<Window>(CancelDocument);
            ScanDocumentCommand = ReactiveCommand.Create<Window>(ScanDocument);
            FileDto = getFileDto;
            FileName = getFileDto.FileName;
            Extension = getFileDto.ContentType;
            Title = "Edit Document";

        }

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

                if (result != null && result.Length > 0)
                {
                    // SelectedFile and the displayed name are updated before the lock check, so a
                    // locked file still shows as selected.
                    SelectedFile = result[0];

                    var file = Path.GetFileName(SelectedFile);
                    FileName = file;
                    Extension = Path.GetExtension(FileName);
                    // Check if file is locked

                    if (IsFileLocked(SelectedFile))
                    {
                        Console.WriteLine($"File '{SelectedFile}' is locked by another process.");
                        return;
                    }

                    
                }
                // Placed after the if, so it runs whenever the dialog closes without an exception,
                // including when no file was picked; a locked file returns earlier and skips it.
                ApplicationServiceProvider.UserAppService.SaveAuditLogs("Update Document", "Document.Document.Service");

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
                ServiceNotifications.Instance.RaiseIsBusyWithTask(true);

                // If no file was picked, SelectedFile is null and OpenRead throws; the catch then
                // lowers the busy flag and prints the message.
                using (var stream = System.IO.File.OpenRead(SelectedFile))
                {
                    // Define the target directory
                    // Uses My Documents, like DocumentsViewModel, so the target does not depend on
                    // where the app is installed.
                    var projectFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    var Fileppath = Path.Combine(projectFolder, "CytaVexcDocuments");


                    if (!Directory.Exists(Fileppath))
                    {
                        Directory.CreateDirectory(Fileppath);
                    }

                   


                    // Path to save the file
                    var fileName = Path.GetFileName(SelectedFile);
                    // FileName and Extension are set again from SelectedFile, so the shown values
                    // match what is sent in the update.
                    FileName = fileName;
                    Extension = Path.GetExtension(FileName);

                    // A unique prefix keeps copies of documents with the same file name apart.
                    filePath = Path.Combine(Fileppath, $"{Guid.NewGuid():N}_{fileName}");


                    using (var fileOutput = new FileStream(filePath, FileMode.Create))
                    {
                        await stream.CopyToAsync(fileOutput);
                    }

                    // Create a FileDto with the uploaded file info
                    var file = UpdateFileDto = new File
                    {
                   
                        Id = FileDto.Id,

                        ContentType = Path.GetExtension(SelectedFile),
                        Length = stream.Length,
                        Name = Path.GetFileNameWithoutExtension(SelectedFile),
                        FileName = Path.GetFileName(SelectedFile),
                        FileKey = Guid.NewGuid().ToString(),
                        Url = filePath,
                    };
                }
               
                // Calls a service to store file details in the database
               var updatedFile = await ApplicationServiceProvider.FilesService.UpdateAsync(UpdateFileDto);

                // The window closes only after UpdateAsync returns; on an exception it stays open,
                // though the copied file may already be in the folder.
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
        /// Uses the same lock test as the add window: an open with FileShare.None fails while
        /// another handle is open, and the low 16 bits of the HRESULT are compared with 32 and 33.
        /// UnauthorizedAccessException is not caught here, so it reaches UploadDocument's catch and
        /// is printed, and no audit entry is written.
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
                var errorCode = Marshal.GetHRForException(ex) & ((1 << 16) - 1);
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
    }
}
