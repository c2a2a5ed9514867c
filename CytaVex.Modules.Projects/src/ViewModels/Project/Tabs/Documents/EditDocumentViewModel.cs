/*
 * Backs a dialog that replaces the stored file behind an existing document record. The constructor
 * seeds the displayed name and extension from the given File. UploadDocument lets the user pick a
 * file and records its path in SelectedFile. CreateDocument depends on that path: it copies the
 * picked file into a folder under My Documents, builds a File that keeps the original Id, sends it
 * to the files service as an update and closes the window. The busy indicator raised during saving
 * is lowered on both success and error. Errors are only written to the console.
 */
using System;
using Avalonia.Controls;
using cytaVex.apps.MVVM.Services.Application;
using ReactiveUI;
using Avalonia.Controls;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Reactive;
using cytaVex.Projects.Dtos;
using System.Reactive.Disposables;
using cytaVex.apps.MVVM.ViewModels;
using Avalonia.Controls.ApplicationLifetimes;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.Modules.Projects.Views.Project.Tabs.Documents;
using cytaVex.Files;
using ReactiveUI.Fody.Helpers;
using File = cytaVex.Files.File;

    namespace cytaVex.Modules.Projects.ViewModels.Project.Tabs.Documents;

    public class EditDocumentViewModel : ViewModelBase
    {
        /// <summary>
        /// Full path of the copy written by the most recent CreateDocument; it becomes the Url of
        /// the updated record.
        /// </summary>
        private string filePath;

        public EditDocumentViewModel(File getFileDto)
        {
            // Each command receives the hosting Window, so handlers can show the file picker over
            // it or close it.
            EditDocumentCommand = ReactiveCommand.Create<Window>(UploadDocument);
            CreateDocumentCommand = ReactiveCommand.Create<Window>(CreateDocument);
            CancelDocumentCommand = ReactiveCommand.Create<Window>(CancelDocument);
            ScanDocumentCommand = ReactiveCommand.Create<Window>(ScanDocument);
            FileDto = getFileDto;
            FileName = getFileDto.FileName;
            // Starts as the record's ContentType; after a file is picked it is replaced with
            // Path.GetExtension, which keeps the leading dot, as in ".pdf".
            Extension = getFileDto.ContentType;
            Title = "Edit Document";
        }
        
        [Reactive]
        public GetProjectDto Project { get; set; } = null!;
        [Reactive]
        public File FileDto { get; set; } = null!;
        [Reactive]
        public ObservableCollection<File> Files { get; set; } = null!;
        [Reactive]
        public File UpdateFileDto { get; set; }
        [Reactive]
        public string FileName { get; set; }
        [Reactive]
        public string Title { get; set; } 
        [Reactive]
        public string Extension { get; set; } 
        [Reactive]
        public string SelectedFile { get; set; }
        public ReactiveCommand<Window, Unit> EditDocumentCommand { get; }
        public ReactiveCommand<Window, Unit> CreateDocumentCommand { get; }

        public ReactiveCommand<Window, Unit> CancelDocumentCommand { get; }
        public ReactiveCommand<Window, Unit> ScanDocumentCommand { get; }
        
        /// <summary>
        /// Runs as async void, so callers cannot await it; every exception inside is caught and
        /// logged instead.
        /// </summary>
        public async void UploadDocument(Window window)
        {
            try
            {
                var dialog = new Avalonia.Controls.OpenFileDialog();

                // The filter's extensions are given without dots, as the dialog filter expects.
                dialog.Filters.Add(new Avalonia.Controls.FileDialogFilter
                {
                    Name = "Document Files",
                    Extensions = { "docx", "pdf", "txt" }
                });
                // ShowAsync yields null when the user cancels, otherwise an array of paths; only
                // the first path is used.
                var result=await dialog.ShowAsync(window);
                // If a file has been selected, process it (e.g., save the file path)
                if (result != null && result.Length > 0)
                {
                    SelectedFile = result[0];
                    var fileName = Path.GetFileName(SelectedFile);
                    FileName = fileName;
                    // For "report.pdf", FileName becomes "report.pdf" and Extension becomes
                    // ".pdf".
                    Extension = Path.GetExtension(FileName);
                    
                    // A locked file is only reported on the console; SelectedFile keeps the path.
                    if (IsFileLocked(SelectedFile))
                    {
                        Console.WriteLine($"File '{SelectedFile}' is locked by another process.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Handle exceptions that may occur if the file is locked or inaccessible
                Console.WriteLine($"An error occurred: {ex.Message}");
            }
        }
        
        public async void CreateDocument(Window window)
        {
            // If no file was picked, SelectedFile is null and opening it throws; the catch then
            // clears the busy flag and logs the error.
            try
            {
                ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
                // The source stream stays open until UpdateFileDto is built, so its Length can
                // still be read there.
                using (FileStream stream = System.IO.File.OpenRead(SelectedFile))
                {
                    // My Documents, so the folder does not depend on where the app is installed.
                    string projectFullPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    string documentPath = Path.Combine(projectFullPath, "CytaVexcDocuments");
                    // Ensure the directory exists
                    if (!Directory.Exists(documentPath))
                    {
                        // CreateDirectory also creates any missing parent folders.
                        Directory.CreateDirectory(documentPath);
                    }

                    // Get the file's original name (including extension)
                    var fileName = Path.GetFileName(SelectedFile);
                    FileName = fileName;
                    Extension = Path.GetExtension(FileName);
                    // Define the final path to save the file
                    filePath = Path.Combine(documentPath, $"{System.Guid.NewGuid():N}_{fileName}");
                    // Create the file and copy the content
                    using (FileStream fileOutput = new FileStream(filePath, FileMode.Create))
                    {
                        // The stored name carries a unique prefix, so records holding the same
                        // file name each keep their own stored copy.
                        await stream.CopyToAsync(fileOutput);
                    }
                    
                    // Reusing FileDto.Id makes the service update the existing record. For
                    // "C:\docs\report.pdf", ContentType is ".pdf", Name is "report", FileName is
                    // "report.pdf", and Url points to the GUID-prefixed copy. A new FileKey is
                    // generated on each save.
                    UpdateFileDto = new File()
                    {
                        Id = FileDto.Id,
                        ContentType = Path.GetExtension(SelectedFile),
                        Length = stream.Length,
                        Name = Path.GetFileNameWithoutExtension(SelectedFile),
                        FileName = Path.GetFileName(SelectedFile),
                        FileKey = System.Guid.NewGuid().ToString(),
                        Url = filePath,
                    };
            
                }

                var result = await ApplicationServiceProvider.FilesService.UpdateAsync(UpdateFileDto);
                
                // Close the window after saving
                window.Close();
                
                // The flag is cleared only after the update and window close succeed; the catch
                // covers every earlier failure.
                ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
            }
            catch (Exception ex)
            {
                ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
                Console.WriteLine("An error occurred: " + ex.Message);
            }
        }
        /// <summary>
        /// Opens the file read-write with FileShare.None, so success means no other handle blocks
        /// exclusive access.
        /// </summary>
        private bool IsFileLocked(string filePath)
        {
            try
            {
                using (FileStream stream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    // Close the stream if successful
                    stream.Close();
                }
            }
            catch (IOException ex)
            {
                // HResult 0x80070020 corresponds to ERROR_SHARING_VIOLATION (32)
                // HResult 0x80070021 corresponds to ERROR_LOCK_VIOLATION (33)
                int errorCode = Marshal.GetHRForException(ex) & 0xFFFF;
                // Masking the HRESULT keeps its low 16 bits, which hold the Win32 code. Any other
                // IOException counts as not locked, and non-IO exceptions escape to
                // UploadDocument's catch.
                return errorCode == 32 || errorCode == 33;
            }

            return false;
        }

        /// <summary>
        /// Closes without saving, so the record keeps its current file.
        /// </summary>
        public void CancelDocument(Window window)
        {
            window.Close();
        }
        
        public void ScanDocument(Window window)
        {
        }
    }
