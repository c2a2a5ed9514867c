/*
 * Confirms the sale of an apartment, parking or premise given as an untyped entity, together with
 * a first payment. Confirm requires a client on the entity and a positive amount. It then copies
 * the entity into its edit DTO marked Sold with the chosen payment type and amount. That DTO goes
 * to the sale confirmation service with a schedule entry (apartment) or a cashier entry built by
 * BuildPayment (parking, premise). After that it writes an audit log and raises a statistics
 * event. Failures are logged and shown in an alert, and the window closes only on success.
 */
using Avalonia.Controls;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Statistics;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Clients;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Projects.ScheduleAppartments.Dtos;
using CytaVex.Users;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Threading;
using System.ComponentModel.DataAnnotations;
using CytaVex.Projects.ScheduleAppartments;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;

public class ConfirmApartmentViewModel : ViewModelBase
{
    
    private readonly IApartmentAppService _apartmentAppService;
    private readonly ICashierAppService   _cashierAppService;
    private readonly IClientStatsAppService _clientStatsAppService;
    private readonly IParkingAppService _parkingAppService;
    private readonly IPremiseAppService _premiseAppService;
    private readonly ISaleConfirmationService _saleConfirmation;
    private readonly IUserAppService _userAppService;
    /// <summary>
    /// Every CashierType value in the enum's numeric order; these are the choices for
    /// SelectedPaymentType.
    /// </summary>
    public   IEnumerable<CashierType> PaymentTypes { get; } = Enum.GetValues(typeof(CashierType)).Cast<CashierType>();

    public ConfirmApartmentViewModel(IApartmentAppService apartmentAppService,
                                     ICashierAppService cashierAppService,
                                     IClientStatsAppService clientStatsAppService,
                                     IParkingAppService parkingAppService,
                                     IPremiseAppService premiseAppService,
                                     ISaleConfirmationService saleConfirmation,
                                     IUserAppService userAppService,
                                     object entity)
    {
        _apartmentAppService   = apartmentAppService;
        _cashierAppService     = cashierAppService;
        _clientStatsAppService = clientStatsAppService;
        _parkingAppService     = parkingAppService;
        _premiseAppService     = premiseAppService;
        _saleConfirmation      = saleConfirmation;
        _userAppService        = userAppService;
        Entity                 = entity;
        
        SaveButtonCommand   = ReactiveCommand.Create<Window>(Confirm);
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);

        // WhenAnyValue emits the current value when it subscribes, so each handler runs once
        // during construction with null and then again on every change.
        this.WhenAnyValue(x => x.TextPercentageValue)
            .Subscribe(_ => GetTotalAmountByPercentageValue(TextPercentageValue));
        this.WhenAnyValue(x => x.TextBoxValue)
            .Subscribe(_ => MaximumeValueValidate());
    }
    
    private object Entity { get; }
    [Reactive] public decimal? TextBoxValue { get; set; }
    
    /// <summary>
    /// The attributes declare 0 to 100 and required; ProcessApartment still sends 0 whenever the
    /// value is null.
    /// </summary>
    [Required,Range(0,100)]
    [Reactive] public int? TextPercentageValue { get; set; }
    
    [Reactive] public bool IsPercentage { get; set; }
    private void GetTotalAmountByPercentageValue(int? textPercentageValue)
    {
        
    }
    [Reactive] public CashierType SelectedPaymentType { get; set; }
    
    private void MaximumeValueValidate()
    {
        
    }
    
    
    public ReactiveCommand<Window, Unit> SaveButtonCommand   { get; }
    
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }

    private async void Confirm(Window window)
    {
        // Guard: ensure a client is assigned before committing the sale
        Guid? clientId = Entity switch
        {
            GetApartmentDto apartment => apartment.ClientId,
            GetParkingDto parking => parking.ClientId,
            GetPremiseDto premise => premise.ClientId,
            _ => null
        };

        // The switch above gives null for any unhandled entity type, so only apartments, parkings
        // and premises with a client get past here, and the later switch never sees another type.
        if (clientId is null)
        {
            await ShowAlertAsync(window, "Please select a client before confirming the payment.");
            return;
        }

        // Rejects null, zero and negative amounts; the Process methods rely on this when they read
        // TextBoxValue with the null-forgiving operator.
        if (TextBoxValue is null or <= 0)
        {
            await ShowAlertAsync(window, "Please enter a valid payment amount.");
            return;
        }
        try
        {

            switch (Entity)
            {
                case GetApartmentDto apartment:
                    await ProcessApartment(apartment);
                    _userAppService.SaveAuditLogs($"Confirm Apartment", "Apartment");
                    // clientId.Value is the same id the guard checked, so the event always has a
                    // client.
                    StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(apartment.Floor.Bloc.ProjectId, clientId.Value));
                    break;
                case GetParkingDto parking:
                    await ProcessesParking(parking);
                    StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(parking.ProjectId, clientId.Value));
                    _userAppService.SaveAuditLogs($"Confirm Parking", "Parking");
                    break;
                case GetPremiseDto premise:
                    await ProcessesPremise(premise);
                    StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(premise.ProjectId, clientId.Value));
                    _userAppService.SaveAuditLogs($"Confirm Premise", "Premise");
                    break;
            }
        }
        catch (Exception exception)
        {
            // The log carries the entity's type name and the client id; the window stays open
            // afterwards so the user can correct the input and save again.
            AppLog.Error(exception, "Failed to confirm the payment for {EntityType} and client {ClientId}", Entity.GetType().Name, clientId);
            await ShowAlertAsync(window, "An error occurred while confirming the payment. Please verify the data and try again.");
            return;
        }

        // Reached only when the service call, audit log and statistics event all finished without
        // throwing.
        window.Close();
    }

    /// <summary>
    /// Awaits the modal alert owned by the given window, so the caller continues only after the
    /// user closes it.
    /// </summary>
    private static async Task ShowAlertAsync(Window owner, string message)
    {
        var alert = new AlertWindow { DataContext = new AlertWindowViewModel(message) };
        await alert.ShowDialog(owner);
    }

    private async Task ProcessesPremise(GetPremiseDto premise)
    {
        // The mapped DTO gets the sale fields below; the premise's own project id is used for the
        // cashier entry.
        var editPremise = ObjectMapper.Map<EditPremiseDto>(premise);
    
        editPremise.Status = Status.Sold;
        editPremise.PaymentType = SelectedPaymentType;
        editPremise.Payments = TextBoxValue!.Value;
        // Only locauxId is given, so BuildPayment tags the entry as a Premise with this premise's
        // id.
        await _saleConfirmation.ConfirmPremiseAsync(editPremise, BuildPayment(editPremise.ClientId, premise.ProjectId, locauxId: premise.Id));
    }
    
    private async Task ProcessesParking(GetParkingDto parking)
    {
        var editParking = ObjectMapper.Map<EditParkingDto>(parking);
    
        editParking.Status = Status.Sold;
        editParking.PaymentType = SelectedPaymentType;
        editParking.Payments = TextBoxValue!.Value;
        // Only parkingId is given, so BuildPayment returns PropertyType Parking with PropertyId
        // equal to parking.Id.
        await _saleConfirmation.ConfirmParkingAsync(editParking, BuildPayment(editParking.ClientId, parking.ProjectId, parkingId: parking.Id));
    }

    private async Task ProcessApartment(GetApartmentDto apartment)
    {
        // Apartments are not sent through BuildPayment; the payment goes in as a schedule entry
        // created as the latest one, already Paid and dated now.
        var editApartment = ObjectMapper.Map<EditApartmentDto>(apartment);
    
        editApartment.Status = Status.Sold;
        editApartment.PaymentType = SelectedPaymentType;
        editApartment.Payment = TextBoxValue!.Value;
    
        // apartment.ClientId is not null at this point because Confirm already refused a null
        // client for apartments; the project comes from the apartment's floor and bloc.
        await _saleConfirmation.ConfirmApartmentAsync(editApartment, new ScheduleApartmentDto()
        {
            IsCreate =  true,
            IsLatestSchedule = true,
            Amount = TextBoxValue.Value,
            AppartmentId = apartment.Id,
            ClientId = apartment.ClientId!.Value,
            PaymentStatus = PaymentStatus.Paid,
            Percentage = TextPercentageValue ?? 0,
            PaymentDate = DateTime.Now
        }, apartment.Floor.Bloc.ProjectId);
    }
    
    // Single payment record for a sale (apartment, parking or premise)
    private CreateCashierDto BuildPayment(Guid? clientId, Guid projectId, Guid? appartmentId = null, Guid? parkingId = null, Guid? locauxId = null)
    {
        // The first id that has a value decides the property: apartment, then parking, then
        // premise. If none is given the id is null and the type falls back to Appartment.
        var (propertyId, propertyType) = appartmentId.HasValue
            ? ((Guid?)appartmentId.Value, CashierPropertyType.Appartment)
            : parkingId.HasValue
                ? ((Guid?)parkingId.Value, CashierPropertyType.Parking)
                : locauxId.HasValue
                    ? ((Guid?)locauxId.Value, CashierPropertyType.Premise)
                    : ((Guid?)null, CashierPropertyType.Appartment);

        // The entry is a payment from the client, dated with local time; Amount is the entered
        // value, which Confirm has already checked is positive.
        return new CreateCashierDto
        {
            EntityType      = CashierEntityType.Client,
            EntityId        = clientId,
            Date            = DateTime.Now,
            Amount          = TextBoxValue,
            CashierType     = SelectedPaymentType,
            ProjectId       = projectId,
            TransactionType = TransactionType.Payment,
            PropertyId      = propertyId,
            PropertyType    = propertyType
        };
    }
    
    private void CancelButton(Window window)
    {
        window.Close();
    }
}
