/*
 * Runs the cancellation dialog for the unit shown by a parent detail view model, which may be an
 * apartment, a local or a parking. The constructor picks localization keys from the parent's exact
 * type. PrepareAsync resets the input and stores the unit's active reservation option, and that
 * option decides which path ConfirmCancelCommand takes. Confirming first uploads any picked
 * attachment for the parent's selected client. It then either cancels through the reservation
 * option service and syncs the parent, or, with no stored option, asks the parent to cancel
 * directly. Results and errors appear in Message.
 */
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Enums;
using CytaVex.Files;
using CytaVex.Projects;
using CytaVex.Modularity;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Locals;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings;
using ReactiveUI.Fody.Helpers;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CytaVex.Users;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Others
{
    public class CancelEntityViewModel : ViewModelBase
    {
        private readonly IFilesService _filesService;
        private readonly IUserAppService _userAppService;
        /// <summary>
        /// The parent detail view supplies the unit reference, the selected client, and the cancel
        /// and close actions.
        /// </summary>
        private readonly IEntityDetailViewModel _parentVm;

        // Option de réservation active de l'unité (null si aucune)
        private ReservationOptionDto? _option;
        /// <summary>
        /// A null or empty path means ConfirmCancelCommand uploads nothing.
        /// </summary>
        private string? _attachmentFilePath;

        public CancelEntityViewModel(
            IFilesService filesService,
            IUserAppService userAppService,
            IEntityDetailViewModel parentVm)
        {
            DepositText = string.Empty;
            CancelReason = string.Empty;
            Message = string.Empty;
            _filesService = filesService;
            _userAppService = userAppService;
            _parentVm = parentVm;
            // The comparison uses the exact type, so a subclass or any other parent gets only the
            // generic title and leaves LocalizedCancelAssuringText unset.
            if (_parentVm.GetType() == typeof(ApartmentViewModel))
            {
                LocalizedTitle = "CancelApartment";
                LocalizedCancelAssuringText = "AreYouSureYouWantToCancelTheApartment";
            }
            else if (_parentVm.GetType() == typeof(LocalViewModel))
            {
                LocalizedTitle = "CancelLocal";
                LocalizedCancelAssuringText = "AreYouSureYouWantToCancelTheLocal";
            }
            else if (_parentVm.GetType() == typeof(ParkingViewModel))
            {
                LocalizedTitle = "CancelParking";
                LocalizedCancelAssuringText = "AreYouSureYouWantToCancelTheParking";
            }
            else
            {
                LocalizedTitle = "Cancel";
            }
        }

        #region Properties
        [Reactive]
        public string LocalizedTitle { get; set; }
        [Reactive]
        public string LocalizedCancelAssuringText { get; set; }

        /// <summary>L'option de réservation active de l'unité porte un acompte versé.</summary>
        [Reactive]
        public bool HasDeposit { get; set; }

        /// <summary>Libellé de l'acompte sur l'option, ou chaîne vide si aucun.</summary>
        [Reactive]
        public string DepositText { get; set; }

        /// <summary>Retenir l'acompte malgré l'annulation.</summary>
        [Reactive]
        public bool WithholdDeposit { get; set; }

        /// <summary>Motif d'annulation.</summary>
        [Reactive]
        public string CancelReason { get; set; }

        /// <summary>Message à afficher sous les contrôles.</summary>
        [Reactive]
        public string Message { get; set; }

        /// <summary>
        /// HasMessage has no notification of its own, so each place that changes Message after
        /// construction raises HasMessage by hand.
        /// </summary>
        public bool HasMessage => !string.IsNullOrEmpty(Message);

        /// <summary>
        /// Réinitialise la saisie puis relit l'option de réservation active de l'unité pour
        /// afficher le message d'acompte. Best effort, jamais bloquant.
        /// </summary>
        public async Task PrepareAsync()
        {
            Message = string.Empty;
            WithholdDeposit = false;
            CancelReason = string.Empty;
            // Clearing _option first means that a lookup finding nothing active leaves
            // confirmation on the direct cancel path.
            _option = null;
            HasDeposit = false;
            DepositText = string.Empty;
            ReactiveUI.IReactiveObjectExtensions.RaisePropertyChanged(this, nameof(HasMessage));
            // A parent that is not an IEntityPage has no unit reference to look up, so no option
            // or deposit is shown.
            if (_parentVm is not IEntityPage page)
            {
                return;
            }
            try
            {
                var option = await ApplicationServiceProvider
                    .CreatePerCallService<IReservationOptionService>()
                    .GetForUnitAsync(page.EntityRef.EntityType, page.EntityRef.Id);
                // Only a Pending or Confirmed option counts as active, and any other status is
                // treated like a missing option.
                if (option == null || option.Status is not (ReservationOptionStatus.Pending or ReservationOptionStatus.Confirmed))
                {
                    return;
                }
                _option = option;
                // A deposit of 0 shows no text. For example, DepositPaid 1500 fills
                // CancelDepositFormat with Money.Exact(1500).
                HasDeposit = option.DepositPaid > 0;
                if (HasDeposit)
                {
                    DepositText = string.Format(
                        LanguageLocalizer.Instance["CancelDepositFormat"],
                        Money.Exact(option.DepositPaid));
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged and are not passed to the caller.
                CytaVex.Apps.MVVM.Services.Logging.AppLog.Error(ex, "Lecture de l'option de réservation avant annulation");
            }
        }

        // --- Pièce jointe de l'annulation ------------------------------------------------------------
        // Copiée sous Mes Documents et enregistrée pour le client sélectionné à la confirmation
        // (UploadAtttachmentToClient).
        [Reactive] public string? AttachmentFileName { get; set; }
        [Reactive] public bool IsThereAttachment { get; set; }

        public ReactiveUI.ReactiveCommand<Unit, Unit> AddAttachmentCommand =>
            ReactiveUI.ReactiveCommand.CreateFromTask(AddAttachment);

        private async Task AddAttachment()
        {
            var options = new FilePickerOpenOptions
            {
                AllowMultiple = false,
                FileTypeFilter = new[] { new FilePickerFileType("Document files (*.pdf, *.docx, *.xlsx, *.txt)")
                    { Patterns = new[] { "*.pdf", "*.docx", "*.xlsx", "*.txt" } } }
            };
            // Without a classic desktop lifetime there is no main window to host the picker, so
            // the command does nothing.
            if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
                return;
            var file = (await TopLevel.GetTopLevel(lifetime.MainWindow!)!.StorageProvider.OpenFilePickerAsync(options))
                .FirstOrDefault();
            // The file is null when the picker is dismissed, and any earlier attachment is kept.
            if (file is null)
                return;

            // The URI's local path is unescaped, so %20 becomes a space, and has no slash before a
            // Windows drive letter.
            _attachmentFilePath = file.Path.LocalPath;
            // The shown name is unescaped separately, so a name containing %20 is shown with a
            // space.
            AttachmentFileName = Uri.UnescapeDataString(file.Name);
            IsThereAttachment = true;
        }

        public ReactiveUI.ReactiveCommand<Unit, Unit> RemoveAttachmentCommand =>
            ReactiveUI.ReactiveCommand.CreateFromTask(RemoveAttachment);

        private async Task RemoveAttachment()
        {
            // Clearing the path is what stops ConfirmCancelCommand from uploading; the name and
            // flag only drive the view.
            AttachmentFileName = string.Empty;
            IsThereAttachment = false;
            _attachmentFilePath = null;
        }
        #endregion
        /// <summary>
        /// The command is built anew on each read and closes the dialog without cancelling
        /// anything.
        /// </summary>
        public ReactiveUI.ReactiveCommand<Unit, Unit> CloseCommand
        {
            get
            {
                return ReactiveUI.ReactiveCommand.Create(() =>
                {
                    _parentVm.CloseCancelEntityView();
                });
            }
        }
        public ReactiveUI.ReactiveCommand<Unit, Unit> ConfirmCancelCommand
        {
            get
            {
                return ReactiveUI.ReactiveCommand.CreateFromTask(async () =>
                {
                    // La pièce jointe est enregistrée avant l'annulation.
                    if (!string.IsNullOrEmpty(_attachmentFilePath))
                        await UploadAtttachmentToClient();

                    // An exception from the upload is not caught here, so it ends the command
                    // before any cancellation. With a stored option and an IEntityPage parent,
                    // cancellation goes through the reservation option service and passes the
                    // withhold choice and the reason.
                    if (_option != null && _parentVm is IEntityPage page)
                    {
                        try
                        {
                            var service = ApplicationServiceProvider.CreatePerCallService<IReservationOptionService>();
                            var outcome = await service.CancelAsync(
                                page.EntityRef.EntityType, page.EntityRef.Id,
                                WithholdDeposit, CancelReason);
                            // When Executed is false, the parent is not updated and the dialog
                            // stays open to show the pending-approval message.
                            if (!outcome.Executed)
                            {
                                // Annulation soumise à approbation.
                                Message = LanguageLocalizer.Instance["CancelPendingApproval"];
                                ReactiveUI.IReactiveObjectExtensions.RaisePropertyChanged(this, nameof(HasMessage));
                                return;
                            }
                            // Synchronise la grille et le détail de l'unité.
                            await _parentVm.CancelEntity(Status.InProgress, true, false);
                            _parentVm.CloseCancelEntityView();
                        }
                        catch (CytaVex.Domain.AppException ex)
                        {
                            // The exception message is used as a localization key, and the dialog
                            // stays open. Other exception types are not caught here.
                            Message = LanguageLocalizer.Instance[ex.Message];
                            ReactiveUI.IReactiveObjectExtensions.RaisePropertyChanged(this, nameof(HasMessage));
                        }
                        // Once the option path is taken, the direct cancel below never runs,
                        // whatever the outcome.
                        return;
                    }
                    // This line is reached when no active option was stored or the parent is not
                    // an IEntityPage.
                    await _parentVm.CancelEntity(Status.InProgress, true, true);
                    _parentVm.CloseCancelEntityView();
                });
            }
        }

        private async Task UploadAtttachmentToClient()
        {
            // With no selected client id, the attachment is dropped without error and cancellation
            // still proceeds.
            if (string.IsNullOrEmpty(_attachmentFilePath) || _parentVm.SelectedClient?.Id == null)
            {
                return;
            }
            var fileStream = System.IO.File.OpenRead(_attachmentFilePath);
            try
            {
                // Copy document to watcher
                var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CytaVexcDocuments");
                // The copy goes to a fixed folder under My Documents, which is created on first
                // use.
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                var fileName = Path.GetFileName(_attachmentFilePath);
                var filePath = Path.Combine(folderPath, fileName);
                // FileMode.Create overwrites an earlier copy with the same file name.
                await using (var fileOutputStream = new FileStream(filePath, FileMode.Create))
                {
                    await fileStream.CopyToAsync(fileOutputStream);
                }

                // Length is read from the source stream, which is still open here. For
                // D:\docs\report.pdf, Name is report, FileName is report.pdf and ContentType is
                // .pdf. Url holds the path of the local copy.
                var fileToCreateDto = new Files.File
                {
                    ContentType = Path.GetExtension(_attachmentFilePath),
                    Length = fileStream.Length,
                    Name = Path.GetFileNameWithoutExtension(_attachmentFilePath),
                    FileName = Path.GetFileName(_attachmentFilePath),
                    FileKey = Guid.NewGuid().ToString(),
                    Url = filePath,
                    Module = Enums.Module.Client,
                    ModuleId = _parentVm.SelectedClient.Id
                };

                await _filesService.CreateAsync(fileToCreateDto);
            }
            finally
            {
                // The source stream is disposed whether the copy and create calls succeed or
                // throw.
                await fileStream.DisposeAsync();
            }
            // This audit entry is written only after a successful upload, because an exception
            // leaves before this line.
            _userAppService.SaveAuditLogs("Upload Document", "Document.Document.Service");
        }
    }
}
