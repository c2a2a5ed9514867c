/*
 * Shows one cashier movement in a sliding panel. The constructor stores the DTO it is given, and a
 * lazy load then replaces that DTO with the full details and fills in the unit label and the
 * attachment file name. The edit, delete, print, close and attachment commands all act on the
 * current DTO. A successful edit reloads the data and sets a flag, and closing the panel reads
 * that flag to decide what to pass back. Delete goes through a supplier-settlement check and a
 * confirmation dialog before it runs.
 */
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Statistics;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Domain;
using CytaVex.Files;
using CytaVex.Modularity;
using CytaVex.Users;
using CytaVex.Modules.Cashier.Models;
using CytaVex.Projects.Units;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace CytaVex.Modules.Cashier.ViewModels
{
    public class CashierOverviewViewModel : LazyLoadedViewModelBase, IEntityPage
    {
        private readonly ICashierAppService _cashierAppService;
        private readonly IFilesService _filesService;
        private readonly IUserAppService _userAppService;
        private readonly IReceiptDocumentService _receipts;
        private readonly IUnitLookupService _units; 
        /// <summary>
        /// Set only when an edit returns a result. CloseCommand passes this view model to
        /// CloseSlidingContent when it is true, and null otherwise.
        /// </summary>
        private bool wasThereAnEdit;
        /// <summary>
        /// Taken from the constructor's DTO so that EntityRef keeps the same id after LoadData
        /// replaces CashierDto.
        /// </summary>
        private readonly Guid _movementId;

        [Reactive]
        public GetCashierDto CashierDto { get; set; }

        [Reactive]
        public string EntityName { get; set; }

        [Reactive]
        public string UnitLabel { get; set; } = string.Empty;

        [Reactive]
        public bool IsThereAttachment { get; set; }
        [Reactive]
        public string AttachmentFileName { get; set; }

        [Reactive]
        public bool IsNotShowEditAndDeleteButtons { get; set; } = false;

        public CashierOverviewViewModel(
            ICashierAppService cashierAppService,
            IFilesService filesService,
            IUserAppService userAppService,
            IReceiptDocumentService receipts,
            IUnitLookupService units,
            GetCashierDto cashierDto)
        {
            _cashierAppService = cashierAppService;
            _units = units;
            _filesService = filesService;
            _userAppService = userAppService;
            _receipts = receipts;

            CashierDto = cashierDto;

            _movementId = cashierDto.Id;
            // Buttons are hidden only for ChequeReTo and TransferTo movements, and only when the
            // movement is marked removed. Every other type keeps the default of false.
            if (cashierDto.TransactionType == TransactionType.ChequeReTo || cashierDto.TransactionType == TransactionType.TransferTo)
                IsNotShowEditAndDeleteButtons = cashierDto.IsRemoved;

            InitializeAsync();
        }

        protected override async Task OnLoadAsync()
        {
            await LoadData();
        }

        public EntityRef EntityRef => new EntityRef("cashier-movement", _movementId);

        /// <summary>
        /// A blank or whitespace reference falls back to the formatted amount. If CashierDto is
        /// null, the amount formatted is 0.
        /// </summary>
        public string EntityDisplayName => !string.IsNullOrWhiteSpace(CashierDto?.Reference)
            ? CashierDto.Reference
            : Money.Format(CashierDto?.Amount ?? 0m);

        private async Task LoadData()
        {
            // Every step after this one reads the reloaded DTO, not the one passed to the
            // constructor.
            CashierDto = await _cashierAppService.GetFullCashierDetails(CashierDto.Id);

            // Needs all four conditions: a Unit entity type, a non-null EntityId, a non-null
            // PropertyType and a unit found by the lookup. If any one fails, the label is empty.
            UnitLabel = CashierDto.EntityType == CashierEntityType.Unit
                        && CashierDto.EntityId is Guid unitId
                        && CashierDto.PropertyType is { } kind
                        && await _units.GetAsync(kind, unitId) is { } unit
                ? unit.Label
                : string.Empty;

            // Both branches set both properties, so a reload after an edit that removed the
            // attachment clears the old file name.
            if(CashierDto.AttachmentId is not null)
            {
                IsThereAttachment = true;
                AttachmentFileName = await _filesService.GetFileNameById(CashierDto.AttachmentId.Value);
            }
            else
            {
                IsThereAttachment = false;
                AttachmentFileName = string.Empty;
            }

        }

        private async Task DeleteCashier()
        {
            await _cashierAppService.DeleteAsync(CashierDto.Id);
            // Only unit movements supply a unit id. A movement with a ProjectId and a non-Unit
            // entity type gives a statistics event with the project and a null unit.
            Guid? unitId = CashierDto.EntityType == CashierEntityType.Unit ? CashierDto.EntityId : null;
            // No statistics event is raised when there is neither a project nor a unit to update.
            if (CashierDto.ProjectId is not null || unitId is not null)
                StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(CashierDto.ProjectId, unitId));
            // The audit entry is written only after DeleteAsync has completed.
            _userAppService.SaveAuditLogs("Delete Cashier", "Cashier.Cashier.Service");
        }

        public ReactiveCommand<Unit, Unit> EditCommand => ReactiveCommand.CreateFromTask(async _ =>
        {
            var editViewModel = (AddCashierViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(AddCashierViewModel), ObjectMapper.Map<CashierLocal>(CashierDto));
            editViewModel.PageName = "EditCashier";
            var edited = await SlidingContentService.Instance.OpenSlidingContentAsync<AddCashierViewModel>
                (editViewModel, false, false, true, true);
            // A null result means the panel closed without saving. Nothing is reloaded, and the
            // edit flag stays as it was.
            if (edited is null) return;
            wasThereAnEdit = true;

            // These calls bracket the reload, so the loaded state is false while LoadData runs.
            Loaded(false);
            await LoadData();
            Loaded(true);
        });

        public ReactiveCommand<Unit, Unit> DeleteCommand => ReactiveCommand.CreateFromTask(async _ =>
        {
            // A movement with a supplier settlement due cannot be deleted. The error is shown and
            // no dialog opens.
            if (await _cashierAppService.SupplierSettlementDueOfAsync(CashierDto.Id) is not null)
            {
                DisplayError(LanguageLocalizer.Instance["CashierIsSupplierSettlement"], 6);
                return;
            }

            // DeleteCashier is handed to the confirmation view model as its action. It is not
            // called directly here.
            ConfirmationViewModel deleteDevisDialog =
                new(DeleteCashier, LanguageLocalizer.Instance["AreYouSureYouWantToDelete"], ConfirmationNature.Delete);
            ConfirmationWindow dialog = new();
            dialog.DataContext = deleteDevisDialog;
            // Without a classic desktop lifetime there is no main window to own the dialog, so the
            // command stops.
            if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime) return;
            // A null dialog result leaves the panel open. Any other result closes it.
            if (await dialog.ShowDialog<ConfirmationViewModel>(lifetime.MainWindow) is null) return;
            SlidingContentService.Instance.CloseSlidingContent(this);
        });

        public ReactiveCommand<Unit, Unit> PrintCommand => ReactiveCommand.CreateFromTask(async _ =>
        {
            // A receipt cannot be produced for a movement whose transaction type is None.
            if (CashierDto.TransactionType == TransactionType.None)
            {
                DisplayError(LanguageLocalizer.Instance["ReceiptNeedsANature"], 4);
                return;
            }
            try
            {
                await _receipts.OpenAsync(CashierDto.Id);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex, "Printing cashier movement {Id}", CashierDto.Id);
                // The exception message is used as the localization key for the error text.
                DisplayError(LanguageLocalizer.Instance[ex.Message], 4);
            }
        });

        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.CreateFromTask(
            async _ => SlidingContentService.Instance.CloseSlidingContent(wasThereAnEdit ? this : null));

        public ReactiveCommand<Unit, Unit> OpenAttachmentCommand =>
            ReactiveCommand.CreateFromTask(async () =>
            {
                await _filesService.OpenFileById(CashierDto.AttachmentId.Value);
            });

    }
}
