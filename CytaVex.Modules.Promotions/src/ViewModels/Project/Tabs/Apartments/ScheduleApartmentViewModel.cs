/*
 * Backs a window for planning an apartment's payment schedule. It loads the apartment's buyers and
 * stored instalments into ListItems, and lets the user add rows by hand or generate instalments
 * for the unplanned balance. Rows are marked paid through a confirmation dialog or removed through
 * a cancel dialog, and waiting rows are saved through the schedule service. The constructor wires
 * every command and starts LoadScheduleData without awaiting it, so the add and generate paths
 * create ListItems when it is still null. Rows are matched by their Counter rather than their Id,
 * and IsValidateAmount gates both adding and saving.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Crm;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.Models;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.ScheduleAppartments;
using CytaVex.Projects.ScheduleAppartments.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments
{
    /// <summary>
    /// Each new row copies its TotalAppartmentAmount from the first row when one exists, else from
    /// Apartment.TotalAmount, so added rows carry the same total as the first row.
    /// </summary>
    public class ScheduleApartmentViewModel : ViewModelBase
    {
        private readonly IScheduleApartmentAppService _scheduleApartmentAppService;
        /// <summary>
        /// Backing field for SelectedItem, whose setter raises a change notification only when the
        /// value differs.
        /// </summary>
        private CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto _selectedItem;

        /// <summary>
        /// Source of the apartment's buyers, read by LoadScheduleData to fill Payers.
        /// </summary>
        private readonly IUnitBuyerService _unitBuyers;
        /// <summary>
        /// Rows shown in the schedule; LoadScheduleData replaces the whole collection, and it stays
        /// null until that load reaches its assignment.
        /// </summary>
        [Reactive] public ObservableCollection<CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto> ListItems { get; set; }

        // === Buyers + co-payer ===
        [Reactive] public List<UnitBuyerDto> Payers { get; set; } = [];
        /// <summary>
        /// Payer whose ClientId is stamped on generated rows and, when there are co-buyers, on a
        /// row being confirmed.
        /// </summary>
        [Reactive] public UnitBuyerDto? SelectedPayer { get; set; }
        /// <summary>
        /// True only when the apartment has more than one buyer.
        /// </summary>
        [Reactive] public bool HasCoBuyers { get; set; }

        /// <summary>
        /// These plain properties raise no change notification; ErrorMessage is rebuilt on each
        /// IsValidateAmount call.
        /// </summary>
        public DateTime PaymentDate { get; set; }
        public int? Percentage { get; set; }
        public string ErrorMessage { get; set; }
        public string Title { get; set; }
        public ClientApartmentDto Apartment { get; set; }
        public CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto SelectedItem
        {
            get => _selectedItem;
            set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
        }
        // Liste des types de paiement
        public IEnumerable<PaymentType> PaymentTypes { get; } = Enum.GetValues(typeof(PaymentType)).Cast<PaymentType>();
        public PaymentType SelectedPaymentType { get; set; }

        /// <summary>
        /// May be null, since the constructor's screen parameter defaults to null.
        /// </summary>
        public IScreen HostScreen { get; }

        /// <summary>
        /// The dialog commands take the row they act on as their parameter; the save, cancel and
        /// close commands take the window to close.
        /// </summary>
        public ScheduleApartmentViewModel(IScheduleApartmentAppService scheduleApartmentAppService, IUnitBuyerService unitBuyers,
            ClientApartmentDto apartmentDetail, IScreen screen = null)
        {
            _scheduleApartmentAppService = scheduleApartmentAppService;
            _unitBuyers = unitBuyers;
            HostScreen = screen;
            Apartment = apartmentDetail;
            CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
            AddNewScheduleButtonCommand = ReactiveCommand.Create(AddNewSchedule);
            GenerateScheduleCommand = ReactiveCommand.CreateFromTask(GenerateScheduleAsync);
            OpenCancelPopupCommand = ReactiveCommand.CreateFromTask<CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto>(DoShowCancelDialogAsync);
            ConfirmDialogCommand = ReactiveCommand.CreateFromTask<CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto>(DoShowConfirmDialogAsync);
            SavePaymentsCommand = ReactiveCommand.CreateFromTask<Window>(SavePayments);
            CloseCommand = ReactiveCommand.Create<Window>(CloseWindow);
            Title = "Schedule Appartment Payment";
            // Not awaited, so the constructor returns while payers and rows are still loading.
            LoadScheduleData();
        }

        public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }
        public ReactiveCommand<Unit, Unit> AddNewScheduleButtonCommand { get; }

        // === Générateur d'échéancier équitable ===
        // Les sommes ne représentent que l'encours restant : on additionne l'échéancier
        // déjà existant (y compris les paiements déjà payés) au montant à générer.
        public ReactiveCommand<Unit, Unit> GenerateScheduleCommand { get; }
        /// <summary>
        /// Down payment share handed to ScheduleGenerator.Generate; any ArgumentException it throws
        /// for these inputs is shown as an error and no rows are added.
        /// </summary>
        public decimal GeneratorDownPercent { get; set; }
        /// <summary>
        /// Number of months passed to the generator, 3 unless the user changes it.
        /// </summary>
        public int GeneratorMonths { get; set; } = 3;
        /// <summary>
        /// When null, generation starts from today's date.
        /// </summary>
        public DateTime? GeneratorStartDate { get; set; }

        /// <summary>
        /// Appends the generator's instalments for the unscheduled balance after the existing rows.
        /// Example: a total of 200000 with rows summing 50000 leaves 150000 to split; an instalment
        /// of 30000 then gets a percentage of 30000 / 200000 * 100 = 15, rounded to two decimals.
        /// </summary>
        private async Task GenerateScheduleAsync()
        {
            if (ListItems == null)
                ListItems = new ObservableCollection<CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto>();

            var first = ListItems.FirstOrDefault();
            // The first row's total wins over the apartment's, and 0 is used when neither has one,
            // which ends in the error below.
            var total = first?.TotalAppartmentAmount ?? Apartment.TotalAmount ?? 0m;
            // Paid and waiting rows both count, so only the balance nobody has planned yet is
            // generated.
            var alreadyCovered = ListItems.Sum(s => s.Amount);
            var remaining = total - alreadyCovered;

            if (remaining <= 0)
            {
                await DisplayErrorPopup("Le prix est déjà entièrement planifié.");
                return;
            }

            List<GeneratedInstalment> suggestion;
            try
            {
                suggestion = ScheduleGenerator.Generate(
                    remaining,
                    GeneratorDownPercent,
                    GeneratorMonths,
                    GeneratorStartDate ?? DateTime.Today);
            }
            catch (ArgumentException ex)
            {
                await DisplayErrorPopup(ex.Message);
                return;
            }

            // New counters continue from the highest existing one, keeping Counter distinct for
            // the lookups in LoadScheduleData.
            var nextId = GetNextScheduleAmountId();
            // The selected payer takes priority over the first row's client, which takes priority
            // over the apartment's client.
            var clientId = SelectedPayer?.ClientId ?? first?.ClientId ?? Apartment.ClientId;
            var apartmentId = first?.AppartmentId ?? Apartment.ApartmentId;

            foreach (var instalment in suggestion)
            {
                ListItems.Add(new CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto
                {
                    Id = null,
                    Counter = ++nextId,
                    // The total comes first: the row works its amount out of it and the percentage.
                    TotalAppartmentAmount = total,
                    Percentage = total == 0 ? 0 : (double)Math.Round(instalment.Amount / total * 100, 2),
                    Amount = instalment.Amount,
                    ClientId = clientId,
                    AppartmentId = apartmentId,
                    PaymentDate = instalment.Date,
                    IsPaid = false,
                    PaymentStatus = PaymentStatus.Waiting,
                    ButtonContent = "Waiting",
                    Color = "Red",
                });
            }
        }
        public ReactiveCommand<CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto, Unit> OpenCancelPopupCommand { get; }
        public ReactiveCommand<CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto, Unit> ConfirmDialogCommand { get; }
        public ReactiveCommand<Window, Unit> SavePaymentsCommand { get; }
        public ReactiveCommand<Window, Unit> CloseCommand { get; }

        /// <summary>
        /// With no input, reloads payers and all rows from the services. With a row, it settles
        /// that row after the confirmation dialog, using the IsSuccess flag on the main window's
        /// DataContext. In both cases the flag is reset to false at the end, so the next
        /// confirmation starts from a cleared flag.
        /// </summary>
        private async Task LoadScheduleData(CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto? input = null)
        {
            if (input == null)
            {
                // Charger les copropriétaires (payeurs possibles) du bien
                if (Apartment.ApartmentId is { } aptId)
                {
                    Payers = await _unitBuyers.GetAsync(PropertyKind.Apartment, aptId);
                    HasCoBuyers = Payers.Count > 1;
                    // The primary buyer is preferred, then the first buyer, or null when the list
                    // is empty.
                    SelectedPayer = Payers.FirstOrDefault(p => p.IsPrimary) ?? Payers.FirstOrDefault();
                }

                // A new collection replaces the old one, so rows added before a reload are
                // dropped.
                ListItems = new ObservableCollection<CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto>();
                var paymentDetails = await _scheduleApartmentAppService.GetScheduleApartmentListByApartmentIdAsync(Apartment.ApartmentId.Value);
                // Counters run 1..n in the order the service returns the rows.
                var count = 0;
                foreach (var item in paymentDetails)
                {
                    count++;
                    var paymentDate = new CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto
                    {
                        Id = item.Id,
                        Counter = count,
                        PaymentDate = item.PaymentDate,
                        // The row works its amount out of the total and the percentage: the total first, the
                        // percentage after the stored amount, which a waiting instalment leaves at 0.
                        TotalAppartmentAmount = item.TotalAmountOfAppartment,
                        Amount = item.Amount,
                        Percentage = item.Percentage,
                        PaymentStatus = item.PaymentStatus,
                        ButtonContent = item.PaymentStatus == PaymentStatus.Paid ? "Paid" : "Waiting",
                        Color = item.PaymentStatus == PaymentStatus.Paid ? "Green" : "Red",
                        AppartmentId = item.AppartmentId,
                        ClientId = item.ClientId,
                        IsPaid = item.PaymentStatus == PaymentStatus.Paid,
                    };
                    ListItems.Add(paymentDate);
                }
            }
            else
            {
                if (((ViewModelBase)Desktop.MainWindow.DataContext).IsSuccess)
                {
                    // Rows are matched by Counter because unsaved rows have no Id.
                    var paymentDate = ListItems.Where(s => s.Counter == input.Counter).FirstOrDefault();
                    paymentDate.IsPaid = true;
                    paymentDate.Color = "Green";
                    paymentDate.ButtonContent = "Paid";
                }
                else
                {
                    // On failure only IsPaid is cleared; Color and ButtonContent keep their
                    // earlier values.
                    var paymentDate = ListItems.Where(s => s.Counter == input.Counter).FirstOrDefault();
                    paymentDate.IsPaid = false;
                }
            }
            ((ViewModelBase)Desktop.MainWindow.DataContext).IsSuccess = false;
        }
        /// <summary>
        /// Returns true for a null or empty list. Each failing check overwrites ErrorMessage, so
        /// only the last failing check's message is shown before false is returned.
        /// </summary>
        private async Task<bool> IsValidateAmount()
        {
            if (ListItems == null || ListItems.Count == 0)
            {
                return true;
            }

            var totalPercentage = ListItems.Sum(s => s.Percentage);
            var totalAmount = ListItems.First().TotalAppartmentAmount;
            var totalInsertedAmount = ListItems.Sum(s => s.Amount);
            ErrorMessage = "";

            if (totalPercentage > 100)
            {
                // Example: percentages 40, 50 and 30 sum to 120; without the last row they make
                // 90, so the message allows 10%.
                double remainingAmount = 100 - (totalPercentage - ListItems.Last().Percentage);
                ErrorMessage = $"Only {remainingAmount}% can be added. Please reduce the percentage values to reach a total of 100% or less.";
            }
            else if ((totalPercentage > 100) && ListItems.Any(s => s.IsPaid == false))
            {
                ErrorMessage = "You've reached 100%. No further percentage can be added since there are unpaid items.";

            }

            // Check total amount then not exceed
            if (totalInsertedAmount > totalAmount)
            {
                // Example: a total of 100000 and rows summing 110000 with a last row of 20000 give
                // 100000 - 90000 = 10000. The last row's amount is cut to 10000, yet the message
                // is still shown and false returned.
                var balanceMoney = totalAmount - (totalInsertedAmount - ListItems.Last().Amount);
                ErrorMessage = $"Only {balanceMoney} more can be added. Please adjust the amounts to reach a total of {totalAmount} or less.";
                if (balanceMoney > 0)
                {
                    ListItems.Last().Amount = balanceMoney;
                }
                else
                {
                    ErrorMessage = "The total entered amount cannot exceed the available total amount.";
                }
            }

            // Only new, unsaved, unpaid rows dated before today are rejected; stored rows may keep
            // past dates.
            var invalidDates = ListItems.Where(s => s.Id == null && s.IsPaid == false && s.PaymentDate < DateTime.Today).ToList();
            if (invalidDates.Any())
            {
                string invalidDatesString = string.Join(", ", invalidDates.Select(s => s.PaymentDate));
                ErrorMessage = $"The following payment dates are\nin the  past and must be corrected: {invalidDatesString}."; 
            }
            if (ErrorMessage.Length > 0)
            {
                await DisplayErrorPopup(ErrorMessage);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the highest Counter, or 0 when Max throws, as it does on an empty list.
        /// </summary>
        private int GetNextScheduleAmountId()
        {
            try
            {
                return ListItems.Max(s => s.Counter);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Validates the rows already present before appending, and that validation may trim the
        /// last row's amount. A blank row dated now is added only when validation passes. Being
        /// async void, it cannot be awaited by its caller.
        /// </summary>
        public async void AddNewSchedule()
        {
            if (ListItems == null)
            {
                ListItems = new ObservableCollection<CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto>();
            }
            ErrorMessage = "";

            // Read before validation, which can change amounts but never counters.
            var amountId = GetNextScheduleAmountId();

            var firstItem = ListItems.FirstOrDefault();

            var amountTotal = firstItem?.TotalAppartmentAmount ?? Apartment.TotalAmount ?? 0;

            var clientId = firstItem?.ClientId ?? Apartment.ClientId;

            var appartmentId = firstItem?.AppartmentId ?? Apartment.ApartmentId;

            if (await IsValidateAmount())
            {
                ListItems.Add(new CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto
                {
                    Id = null,   // <-- IMPORTANT : toujours null pour une nouvelle ligne
                    Counter = amountId + 1,
                    Percentage = 0,
                    Amount = 0,
                    TotalAppartmentAmount = amountTotal,
                    ClientId = clientId,
                    AppartmentId = appartmentId,
                    PaymentDate = DateTime.Now,
                    IsPaid = false,
                    PaymentStatus = PaymentStatus.Waiting,
                    ButtonContent = "Waiting",
                    Color = "Red",
                });
            }
        }
        /// <summary>
        /// Removes the row only when the shared ButtonClick value reads Save once the cancel dialog
        /// has closed. It then clears the value, so a later dialog close does not reuse it.
        /// </summary>
        private void RemovedItemsFromList(CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto schedule)
        {
            if (ApplicationLocalDataProvider.ButtonClick == "Save")
            {
                ListItems.Remove(schedule);
                ApplicationLocalDataProvider.ButtonClick = "";
            } 
        }
        /// <summary>
        /// Saves only rows with a positive amount that are still waiting, so paid rows and blank
        /// new rows are skipped. Calls run one after another; if one throws, rows saved before it
        /// stay saved and true is not returned.
        /// </summary>
        private async Task<bool> ProcessScheduleApartment()
        {
            if (await IsValidateAmount())
            {
                var scheduleAmounts = ListItems
                    .Where(s => s != null && s.Amount > 0 && s.PaymentStatus == PaymentStatus.Waiting)
                    .ToList();

                // Boucle sur toutes les dates de paiement pour les enregistrer
                foreach (var amount in scheduleAmounts)
                {
                    // A row without an Id gets a fresh Guid and IsCreate true; a stored row keeps
                    // its Id and is sent with IsCreate false.
                    await _scheduleApartmentAppService.CreateOrUpdateScheduleAppartmentAsync(new ScheduleApartmentDto
                    {
                        Id = amount.Id ?? Guid.NewGuid(),
                        IsCreate = amount.Id == null,
                        Amount = amount.Amount,
                        IsLatestSchedule = true,
                        AppartmentId = amount.AppartmentId,
                        ClientId = amount.ClientId,
                        PaymentDate = amount.PaymentDate,
                        Percentage = amount.Percentage,
                        PaymentStatus = amount.PaymentStatus
                    }, Apartment.ProjectId);
                }

                return true;
            }
            return false; // Validation a échoué
        }

        /// <summary>
        /// Shows nothing for a null or empty message, or when no main window is found; callers
        /// carry on either way.
        /// </summary>
        private async Task DisplayErrorPopup(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                var popUp = new CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments.MessageBox(message)
                {
                    Title = "Error"
                };

                var parentWindow = FindParentWindow(); // Méthode pour trouver la fenêtre parente
                if (parentWindow is not null)
                {
                    await popUp.ShowDialog(parentWindow); // Affichage modale
                }
            }
        }
        /// <summary>
        /// Returns the main window only under a classic desktop lifetime, otherwise null.
        /// </summary>
        private Window? FindParentWindow()
        {
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                return desktop.MainWindow; // Retourne la fenêtre principale
            }
            return null;
        }
        private  void CancelButton(Window window)
        {
            window.Close();
        }
        // Méthode pour afficher un avertissement et attendre l'action
        public async Task DoShowCancelDialogAsync(CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto scheduleAmount)
        {
            // The row is removed only after the modal dialog closes, and only when a parent window
            // exists.
            var cancel = new CancelAppartment(scheduleAmount);
            var parentWindow = FindParentWindow(); // Méthode pour trouver la fenêtre parente
            if (parentWindow is not null)
            {
                await cancel.ShowDialog<CancelApartmentViewModel>(parentWindow); // Affichage modale

                // Retirer la liste
                RemovedItemsFromList(scheduleAmount);
            }
        }

        // Méthode pour afficher un avertissement et attendre l'action
        private async Task DoShowConfirmDialogAsync(CytaVex.Modules.Promotions.Models.CreateScheduleAmountDto data)
        {
            // With co-buyers, the row is credited to the selected payer before the dialog receives
            // it.
            if (SelectedPayer != null && HasCoBuyers)
                data.ClientId = SelectedPayer.ClientId;

            var confirmation = new ConfirmationBox(data, Apartment.ProjectId);
            var parentWindow = FindParentWindow(); // Méthode pour trouver la fenêtre parente
            if (parentWindow is not null)
            {
                // Marked paid before the dialog opens; LoadScheduleData then keeps or clears the
                // flag from IsSuccess once the dialog closes.
                data.IsPaid =   true;
                await confirmation.ShowDialog<ConfirmationBox>(parentWindow); // Affichage modale
                await LoadScheduleData(data);
            }
        }

        /// <summary>
        /// The window stays open when validation fails, so the user can correct the rows.
        /// </summary>
        private async Task SavePayments(Window window)
        {
            if (await ProcessScheduleApartment())
            { 
                window.Close();
            }
        }
        /// <summary>
        /// Same effect as CancelButton: both close the window passed as the command parameter.
        /// </summary>
        private static void CloseWindow(Window window)
        {
            window.Close();
        }
    }
}
