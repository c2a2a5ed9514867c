/*
 * Drives a sliding editor that creates or edits a framework contract with a supplier. The
 * constructor copies fields from an optional existing contract, wires the commands and starts lazy
 * loading. OnLoadAsync then fetches the supplier list, selects the contract's supplier and, when
 * editing, fills the child order rows. Save builds a DTO from the editor fields and sends it to
 * the contract service, while close-contract asks that service to close the edited contract. Both
 * commands close the sliding panel on success and otherwise show a localized error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Clients.Dtos;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Purchases.ViewModels
{
    public class AddEditFrameworkContractViewModel : LazyLoadedViewModelBase
    {
        private readonly IFrameworkContractService _contracts;
        private readonly ISupplierAppService _suppliers;
        /// <summary>
        /// Null means create mode; after a successful save it holds the contract returned by the
        /// service.
        /// </summary>
        private FrameworkContractDto? _edit;

        public AddEditFrameworkContractViewModel(IFrameworkContractService contracts, ISupplierAppService suppliers, FrameworkContractEditorContext? context = null)
        {
            _contracts = contracts;
            _suppliers = suppliers;
            _edit = context?.Edit;

            // SelectedSupplier is not restored here because the supplier list only arrives in
            // OnLoadAsync.
            if (_edit is not null)
            {
                Subject   = _edit.Subject;
                Ceiling   = _edit.Ceiling;
                StartDate = _edit.StartDate;
                EndDate   = _edit.EndDate;
                Notes     = _edit.Notes ?? string.Empty;
            }

            SaveCommand          = ReactiveCommand.CreateFromTask(SaveAsync);
            CloseContractCommand = ReactiveCommand.CreateFromTask(CloseContractAsync);
            CancelCommand        = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditFrameworkContractViewModel>());

            // CanSave is a computed property, so its change must be raised by hand; the permission
            // part of it is not observed and is only re-read when one of these three values
            // changes.
            this.WhenAnyValue(
                    x => x.Subject,
                    x => x.Ceiling,
                    x => x.SelectedSupplier)
                .Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));

            BeginLoading();
        }

        public string EditorTitle => _edit is not null
            ? $"{LanguageLocalizer.Instance["FrameworkContract"]} {_edit.Number}"
            : LanguageLocalizer.Instance["AddFrameworkContract"];

        public bool IsEdit   => _edit is not null;
        /// <summary>
        /// A new contract counts as active, so CanClose depends only on the permission until one is
        /// saved.
        /// </summary>
        public bool IsActive => _edit is null || _edit.Status == FrameworkContractStatus.Active;

        // --- editor fields -------------------------------------------------

        [Reactive] public List<SelectItemDto> Suppliers { get; set; } = new();
        [Reactive] public SelectItemDto? SelectedSupplier { get; set; }
        [Reactive] public string Subject { get; set; } = string.Empty;
        [Reactive] public decimal Ceiling { get; set; }
        [Reactive] public DateTime? StartDate { get; set; } = DateTime.Today;
        [Reactive] public DateTime? EndDate { get; set; }
        [Reactive] public string Notes { get; set; } = string.Empty;

        public string GaugeText => _edit is null
            ? string.Empty
            : string.Format(LanguageLocalizer.Instance["FrameworkGaugeFormat"],
                Money.Format(_edit.Consumed), Money.Format(_edit.Ceiling), _edit.Percent.ToString("0.#"), Money.Format(_edit.Remaining));

        /// <summary>
        /// Clamped for the gauge: a contract at 130 percent shows 100, and create mode shows 0.
        /// </summary>
        public double Percent => (double)(Math.Min(100, _edit?.Percent ?? 0));
        public bool IsNearCeiling => _edit?.IsNearCeiling ?? false;

        public ObservableCollection<ChildOrderRow> Orders { get; } = new();
        public bool HasOrders => Orders.Count > 0;

        [Reactive] public string EditorError { get; set; } = string.Empty;
        public bool HasError => !string.IsNullOrEmpty(EditorError);

        public bool CanSave => !string.IsNullOrWhiteSpace(Subject)
                               && Ceiling > 0
                               && SelectedSupplier is not null
                               && PermissionConverter.CheckPermission("Permissions.Achats.FrameworkContracts.Create");

        public bool CanClose => IsActive && PermissionConverter.CheckPermission("Permissions.Achats.FrameworkContracts.Update");

        public ReactiveCommand<Unit, Unit> SaveCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseContractCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        // --- loading -------------------------------------------------------

        protected override async Task OnLoadAsync()
        {
            var suppliers = await _suppliers.GetShortSuppliersListAsync();
            Suppliers = suppliers.OrderBy(s => s.Name).ToList();
            // In create mode the compared value is null, so no supplier is preselected.
            SelectedSupplier = Suppliers.FirstOrDefault(s => s.Id == _edit?.SupplierId);

            if (_edit is not null)
            {
                // Clearing first keeps a repeated load from duplicating rows.
                Orders.Clear();
                foreach (var order in await _contracts.GetOrdersAsync(_edit.Id))
                    Orders.Add(new ChildOrderRow(order));
                // HasOrders is computed from the collection and needs its own notification after
                // the refill.
                this.RaisePropertyChanged(nameof(HasOrders));
            }
        }

        private async Task SaveAsync()
        {
            try
            {
                EditorError = string.Empty;
                // A new contract is sent with an empty Id; a cleared start date falls back to
                // today, and the status is kept or set to Active.
                var dto = new FrameworkContractDto {
                    Id        = _edit?.Id ?? Guid.Empty,
                    SupplierId= SelectedSupplier?.Id ?? Guid.Empty,
                    Subject   = Subject,
                    Ceiling   = Ceiling,
                    StartDate = StartDate ?? DateTime.Today,
                    EndDate   = EndDate,
                    Notes     = Notes,
                    Status    = _edit?.Status ?? FrameworkContractStatus.Active
                };
                // The saved result replaces the edited contract before the panel closes, and the
                // panel is closed with this view model as its argument.
                _edit = await _contracts.SaveAsync(dto);
                SlidingContentService.Instance.CloseSlidingContent<AddEditFrameworkContractViewModel>(this);
            }
            catch (Exception ex)
            {
                // The exception message is used as a localization key rather than shown as is.
                EditorError = LanguageLocalizer.Instance[ex.Message];
            }
            // Raised on both paths, so a successful save also clears any earlier error display.
            this.RaisePropertyChanged(nameof(HasError));
        }

        private async Task CloseContractAsync()
        {
            // Closing only applies to an existing contract; in create mode the command does
            // nothing.
            if (_edit is null) return;
            try
            {
                await _contracts.CloseAsync(_edit.Id);
                SlidingContentService.Instance.CloseSlidingContent<AddEditFrameworkContractViewModel>(this);
            }
            catch (Exception ex)
            {
                EditorError = LanguageLocalizer.Instance[ex.Message];
                this.RaisePropertyChanged(nameof(HasError));
            }
        }
    }
}
