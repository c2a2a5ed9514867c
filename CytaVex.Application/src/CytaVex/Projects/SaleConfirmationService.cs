using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Projects.ScheduleAppartments;
using CytaVex.Projects.ScheduleAppartments.Dtos;

namespace CytaVex.Projects;

/// <summary>
/// Confirms a sale in one transaction: the unit is saved as sold, and its payment is recorded —
/// as a paid instalment of the apartment's schedule, or as a cash movement for a premise or a
/// parking. Either everything is saved or nothing is.
/// </summary>
public class SaleConfirmationService : AppServiceBase, ISaleConfirmationService
{
    private readonly IApartmentAppService _apartments;
    private readonly IPremiseAppService _premises;
    private readonly IParkingAppService _parkings;
    private readonly IScheduleApartmentAppService _schedules;
    private readonly ICashierAppService _cashiers;
    private readonly IUnitOfWork _unitOfWork;

    public SaleConfirmationService(
        IApartmentAppService apartments,
        IPremiseAppService premises,
        IParkingAppService parkings,
        IScheduleApartmentAppService schedules,
        ICashierAppService cashiers,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _apartments = apartments;
        _premises = premises;
        _parkings = parkings;
        _schedules = schedules;
        _cashiers = cashiers;
        _unitOfWork = unitOfWork;
    }

    public async Task ConfirmApartmentAsync(EditApartmentDto unit, ScheduleApartmentDto settlement, Guid projectId)
    {
        await using var transaction = await _unitOfWork.BeginTransactionAsync();
        await _apartments.UpdateAsync(unit);
        // The status path logs the sale on the unit's timeline and provisions the seller's commission.
        await _apartments.UpdateApartmentStatusAsync(unit.Id, unit.ClientId!.Value, (unit.PaymentType ?? CashierType.Cash).ToPaymentType(), unit.Status);
        await _schedules.CreateOrUpdateScheduleAppartmentAsync(settlement, projectId);
        await transaction.CommitAsync();
    }

    public async Task ConfirmPremiseAsync(EditPremiseDto unit, CreateCashierDto payment)
    {
        await using var transaction = await _unitOfWork.BeginTransactionAsync();
        await _premises.UpdateAsync(unit);
        await _cashiers.CreateAsync(payment);
        await transaction.CommitAsync();
    }

    public async Task ConfirmParkingAsync(EditParkingDto unit, CreateCashierDto payment)
    {
        await using var transaction = await _unitOfWork.BeginTransactionAsync();
        await _parkings.UpdateAsync(unit);
        await _cashiers.CreateAsync(payment);
        await transaction.CommitAsync();
    }
}
