/*
 * Manages the payment schedule of one client apartment. The constructor wires the commands and
 * loads the stored instalments into ListItems as numbered rows, and AddNewSchedule appends blank
 * rows. IsValidateAmount is shared by adding and saving: it checks the percentage and amount
 * totals and past dates, and shows any error in a modal box over the main window. Saving sends
 * open rows to the schedule service and then closes the window passed to the command. The cancel
 * and confirm dialogs update rows afterwards through state kept outside this class: ButtonClick
 * and the main window view model's IsSuccess.
 */
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Enums;
using cytaVex.Modules.Projects.Models;
using cytaVex.Modules.Projects.ViewModels.Project;
using cytaVex.Modules.Projects.Views.Project.Tabs.Apartments;
using cytaVex.Projects;
using cytaVex.Projects.Dtos;
using cytaVex.Projects.ScheduleAppartments.Dtos;
using ReactiveUI;
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using cytaVex.Modules.Projects.ViewModels.Project.Others;
using Abp.Application.Services.Dto;

namespace cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;

public class ScheduleApartmentViewModel : ViewModelBase
{


    public IEnumerable<PaymentType> PaymentTypes { get; } =
        Enum.GetValues(typeof(PaymentType))
            .Cast<PaymentType>();
    public ObservableCollection<CreateScheduleAmountDto> ListItems { get; set; }

    public DateTime PaymentDate { get; set; }

    public int? Percentage { get; set; }

    public string ErrorMessage { get; set; }

    public string Title { get; set; }

    public ClientApartmentDto Apartment { get; set; }

    private CreateScheduleAmountDto _selectedItem;
    public CreateScheduleAmountDto SelectedItem
    {
        get => _selectedItem;
        set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
    }
    public PaymentType SelectedPaymentType { get; set; }

    public IScreen HostScreen { get; }
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }
    public ReactiveCommand<Unit, Unit> AddNewScheduleButtonCommand { get; }
    public ReactiveCommand<CreateScheduleAmountDto, Unit> OpenCancelPopupCommand { get; }
    public ReactiveCommand<CreateScheduleAmountDto, Unit> ConfirmDialogCommand { get; }
    public ReactiveCommand<Window, Unit> SavePaymentsCommand { get; }
    public ReactiveCommand<Window, Unit> CloseCommand { get; }

    /// <summary>
    /// The commands receive their Window from the caller, so this class can close it without
    /// holding a reference. Loading reads Apartment.ApartmentId!.Value, which throws if the id is
    /// null.
    /// </summary>
    public ScheduleApartmentViewModel(ClientApartmentDto apartmentDetail, IScreen screen = null)
    {
        HostScreen = screen;
        Apartment = apartmentDetail;
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
        AddNewScheduleButtonCommand = ReactiveCommand.Create(AddNewSchedule);
        OpenCancelPopupCommand =
            ReactiveCommand.CreateFromTask<CreateScheduleAmountDto>(async (data) => await DoShowCancelDialogAsync(data));
        ConfirmDialogCommand =
            ReactiveCommand.CreateFromTask<CreateScheduleAmountDto>(async (data) => await DoShowConfirmDialogAsync(data));
        SavePaymentsCommand =
            ReactiveCommand.CreateFromTask<Window>(async (window) => await SavePayments(window));
        CloseCommand = ReactiveCommand.Create<Window>(CloseWindow);
        Title = "Schedule Appartment Payment";
        LoadScheduleData();
    }

    /// <summary>
    /// With no input, rebuilds the list from the service, numbering rows from 1 in the order
    /// returned; Counter is how the other methods find a row. With an input row, it applies the
    /// confirmation result to the row with the same Counter. In both paths IsSuccess is reset to
    /// false afterwards.
    /// </summary>
    private async Task LoadScheduleData(CreateScheduleAmountDto input = null)
    {
        if (input == null)
        {
            ListItems = new ObservableCollection<CreateScheduleAmountDto>();
            var scheduledResult = await ApplicationServiceProvider.ScheduleApartmentAppService.GetScheduleApartmentListByApartmentIdAsync(Apartment.ApartmentId!.Value);

            int counter = 0;
            foreach (ScheduleApartmentDto scheduled in scheduledResult)
            {
                counter++;
                // Paid rows show Paid in Green; every other status shows Waiting in Red.
                CreateScheduleAmountDto item = new CreateScheduleAmountDto()
                {
                    Id = scheduled.Id,
                    Counter = counter,
                    PaymentDate = scheduled.PaymentDate,
                    Percentage = scheduled.Percentage,
                    TotalAppartmentAmount = scheduled.TotalAmountOfAppartment,
                    PaymentStatus = scheduled.PaymentStatus,
                    ButtonContent = scheduled.PaymentStatus == PaymentStatus.Paid ? "Paid" : "Waiting",
                    Color = scheduled.PaymentStatus == PaymentStatus.Paid ? "Green" : "Red",
                    AppartmentId = scheduled.AppartmentId,
                    ClientId = scheduled.ClientId,
                    IsPaid = scheduled.PaymentStatus == PaymentStatus.Paid ? true : false,
                    Amount = scheduled.Amount
                };
                ListItems.Add(item);
            }
        }
        else
        {
            // When IsSuccess is false the row reverts to unpaid, undoing the IsPaid that
            // DoShowConfirmDialogAsync set before opening the dialog.
            if (((ViewModelBase)Desktop.MainWindow.DataContext).IsSuccess)
            {
                ListItems.Where(s => s.Counter == input.Counter).FirstOrDefault().IsPaid = true;
                ListItems.Where(s => s.Counter == input.Counter).FirstOrDefault().Color = "Green";
                ListItems.Where(s => s.Counter == input.Counter).FirstOrDefault().ButtonContent = "Paid";
            }
            else
            {
                ListItems.Where(s => s.Counter == input.Counter).FirstOrDefault().IsPaid = false;
            }
        }
        ((ViewModelBase)Desktop.MainWindow.DataContext).IsSuccess = false;
    }
    /// <summary>
    /// Runs every check in turn, and each failing check overwrites ErrorMessage, so only the last
    /// failure is shown. Any message triggers the popup and a false result.
    /// </summary>
    private async Task<bool> IsValidateAmount()
    {
        var totalPercentange = ListItems.Sum(s => s.Percentage);
        // An empty list has no total and nothing entered, so it passes and the first instalment
        // can be added.
        var totalAmount = ListItems.FirstOrDefault()?.TotalAppartmentAmount ?? 0;
        decimal totalEntredAmount = ListItems.Sum(s => s.Amount);
        ErrorMessage = "";

        // Example: rows of 60, 30 and 20 percent total 110, so allowed is 100 - (110 - 20) = 10,
        // the share the last row could still take.
        if (totalPercentange > 100)
        {
            var allowed = 100 - (totalPercentange - ListItems.Last().Percentage);
            ErrorMessage =
                $"Only {allowed}% can be added. Please reduce the percentage values to reach a total of 100% or less.";
        }
        else if (totalPercentange > 100)
        {
            if (ListItems.Any(s => !s.IsPaid))
            {
                ErrorMessage =
                    $"You've reached 100%. No further percentage can be added since there are unpaid items.";
            }
        }

        // Example: a total of 1000 with amounts 400, 300 and 500 gives 1200 entered, so allowed is
        // 1000 - (1200 - 500) = 300 and the last row is cut to 300. The message stays set, so
        // validation still fails and the user sees the corrected value.
        if (totalEntredAmount > totalAmount)
        {
            var allowed = totalAmount - (totalEntredAmount - ListItems.Last().Amount);
            ErrorMessage =
              $"Only {allowed} more can be added. Please adjust the amounts to reach a total of {totalAmount} or less.";

            // If the other rows alone reach the total, allowed is zero or less. The last amount is
            // then kept as it is, and a general message replaces the first one.
            if (allowed > 0)
            {
                ListItems.Last().Amount = allowed;
            }
            else
            {
                ErrorMessage =
               $"The total entered amount cannot exceed the available total amount.";
            }
        }

        // Only unsaved rows (no Id) that are unpaid are checked, so stored instalments may keep
        // past dates. The comparison uses the date part only, so a row dated today passes.
        var invalidSchedules = ListItems
            .Where(s => s.Id == null && s.IsPaid == false && s.PaymentDate.Date < DateTime.Today)
            .ToList();

        if (invalidSchedules.Any())
        {
            var errorMessage = string.Join(", ", invalidSchedules.Select(s => s.PaymentDate));
            ErrorMessage =
             $"The following payment dates are\nin the  past and must be corrected: {errorMessage}.";
        }

        if (ErrorMessage.Length > 0)
        {
            await DisplayErrorPopup(ErrorMessage);
            return false;
        }

        return true;
    }
    /// <summary>
    /// Max throws on an empty list; the catch makes numbering restart at 0, so the first new row
    /// gets Counter 1.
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
    /// Validation runs on the current rows before a new one is added, so a new row can only follow
    /// a valid list. The new row copies total, client and apartment from the first row, or from the
    /// apartment when the list is still empty.
    /// </summary>
    public async void AddNewSchedule()
    {
        if (ListItems == null)
        {
            ListItems = new ObservableCollection<CreateScheduleAmountDto>();
        }

        ErrorMessage = "";
        var counter = GetNextScheduleAmountId();
        if (await IsValidateAmount())
        {
            ListItems.Add(
             new()
             {
                 Counter = counter + 1,
                 Percentage = 0,
                 Amount = 0,
                 TotalAppartmentAmount = ListItems.FirstOrDefault()?.TotalAppartmentAmount ?? Apartment.TotalAmount ?? 0,
                 ClientId = ListItems.FirstOrDefault()?.ClientId ?? Apartment.ClientId,
                 AppartmentId = ListItems.FirstOrDefault()?.AppartmentId ?? Apartment.ApartmentId,
                 PaymentDate = DateTime.Now,
                 IsPaid = false,
                 PaymentStatus = PaymentStatus.Open,
                 ButtonContent = "Waiting",
                 Color = "Red",
             }
         );
        }
    }
    /// <summary>
    /// The cancel dialog reports its outcome through the shared ButtonClick value, and only "Save"
    /// removes the row. The value is then cleared so a later dialog does not act on a stale
    /// outcome.
    /// </summary>
    private void RemovedItemsFromList(CreateScheduleAmountDto schedule)
    {
        if (ApplicationLocalDataProvider.ButtonClick == "Save")
        {
            ListItems.Remove(schedule);
            ApplicationLocalDataProvider.ButtonClick = "";
        }
    }
    /// <summary>
    /// Nothing is sent if validation fails. Only Open rows with an amount above zero are sent, so
    /// empty new rows and rows in any other status are skipped. A row with no Id gets a new Guid
    /// and is sent as a create; a row with an Id is sent as an update. Rows are sent one at a time.
    /// </summary>
    private async Task<bool> ProcessScheduleApartment()
    {
        if (await IsValidateAmount())
        {
            var scheduledUnit = ListItems
          .Where(s => s != null && s.Amount > 0 && s.PaymentStatus == PaymentStatus.Open)
          .ToList();

            foreach (var scheduledItem in scheduledUnit)
            {
                await ApplicationServiceProvider.ScheduleApartmentAppService.CreateOrUpdateScheduleAppartmentAsync(
                    new cytaVex.Projects.ScheduleAppartments.Dtos.ScheduleApartmentDto
                    {
                        Id = scheduledItem.Id ?? Guid.NewGuid(),
                        IsCreate = scheduledItem.Id is null ? true : false,
                        Amount = scheduledItem.Amount,
                        IsLatestSchedule = true,
                        AppartmentId = scheduledItem.AppartmentId,
                        ClientId = scheduledItem.ClientId,
                        PaymentDate = scheduledItem.PaymentDate,
                        Percentage = scheduledItem.Percentage,
                        PaymentStatus = scheduledItem.PaymentStatus,
                    },
                    null
                );
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Waits until the modal box closes. With no main window nothing is shown, but the caller still
    /// treats the rows as invalid.
    /// </summary>
    private async Task DisplayErrorPopup(string message)
    {
        if (!string.IsNullOrEmpty(message))
        {
            var errorWindow = new Views.Project.Tabs.Apartments.MessageBox(message)
            {
                Title = "Error"
            };

            var parentWindow = FindParentWindow();
            if (parentWindow != null)
            {
                await errorWindow.ShowDialog(parentWindow);
            }
        }
    }
    /// <summary>
    /// Returns the main window only under a classic desktop lifetime; any other lifetime, or no
    /// running application, gives null.
    /// </summary>
    private Window? FindParentWindow()
    {
        var appLifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
        return appLifetime?.MainWindow;
    }

    private void CancelButton(Window window) => window.Close();

    /// <summary>
    /// Once the modal dialog closes, the row is removed if the dialog left ButtonClick as "Save".
    /// Without a main window, nothing happens.
    /// </summary>
    public async Task DoShowCancelDialogAsync(CreateScheduleAmountDto scheduleAmount)
    {
        CancelAppartment dialog = new CancelAppartment(scheduleAmount);

        var parentWindow = FindParentWindow();

        if (parentWindow != null)
        {
            await dialog.ShowDialog<CancelApartmentViewModel>(parentWindow);

            RemovedItemsFromList(scheduleAmount);
        }
    }

    /// <summary>
    /// The row is marked paid before the dialog opens. LoadScheduleData then keeps or clears that
    /// mark according to the main window view model's IsSuccess.
    /// </summary>
    private async Task DoShowConfirmDialogAsync(CreateScheduleAmountDto data)
    {
        ConfirmationBox dialog = new ConfirmationBox(data);

        var parentWindow = FindParentWindow();

        if (parentWindow != null)
        {
            data.IsPaid = true;
            await dialog.ShowDialog<ConfirmationBox>(parentWindow);

            await LoadScheduleData(data);
        }
    }
    /// <summary>
    /// The window stays open when validation fails, so the user can correct the rows named in the
    /// error popup.
    /// </summary>
    private async Task SavePayments(Window window)
    {
        if (await ProcessScheduleApartment())
        {
            window.Close();
        }
    }
    static void CloseWindow(Window window) => window.Close();


}
