/*
 * Builds a read-only financial report for one project: its name, five cost natures, one revenue
 * nature, the margin, and a month-by-month split of the current year's costs. GetReportAsync
 * awaits each private query in turn. Each query returns dated pieces with an amount, and Nature
 * wraps them with their sum. Costs come from validated work situations, stock consumption,
 * timesheet entries, approved or paid HR expenses, and outgoing cash lines that did not settle a
 * supplier due. Revenue comes from reserved or sold lots that have a client. All repository
 * queries use AsNoTracking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Cashiers;
using CytaVex.Carriers;
using CytaVex.Domain;
using CytaVex.Hr;
using CytaVex.Projects;
using CytaVex.Purchases;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

/// <summary>Rapport financier du chantier — coût engagé par nature. Requêtes inline :
/// aucune mutation, aucun événement métier, aucune écriture en base.</summary>
public class SiteAnalyticsService : AppServiceBase, ISiteAnalyticsService
{
    private readonly IRepository<WorkSituation, Guid> _situations;
    private readonly IRepository<PurchaseOrder, Guid> _orders;
    private readonly IRepository<SupplierPaymentDue, Guid> _dues;
    private readonly IRepository<SupplierDuePayment, Guid> _payments;
    private readonly IRepository<Cashier, Guid> _cashiers;
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IRepository<Parking, Guid> _parkings;
    private readonly IRepository<Premise, Guid> _premises;
    private readonly IRepository<Project, Guid> _projects;
    private readonly IRepository<Expense, Guid> _hrExpenses;
    private readonly IRepository<Employee, Guid> _hrEmployees;
    private readonly ISiteStockService _stock;
    private readonly ITimeSheetService _timeSheets;

    public SiteAnalyticsService(IRepository<WorkSituation, Guid> situations, IRepository<PurchaseOrder, Guid> orders,
        IRepository<SupplierPaymentDue, Guid> dues, IRepository<SupplierDuePayment, Guid> payments,
        IRepository<Cashier, Guid> cashiers, IRepository<Apartment, Guid> apartments,
        IRepository<Parking, Guid> parkings, IRepository<Premise, Guid> premises, IRepository<Project, Guid> projects,
        IRepository<Expense, Guid> hrExpenses, IRepository<Employee, Guid> hrEmployees,
        ISiteStockService stock, ITimeSheetService timeSheets, ICurrentUser currentUser, ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _situations = situations; _orders = orders; _dues = dues; _payments = payments;
        _cashiers = cashiers; _apartments = apartments; _parkings = parkings; _premises = premises;
        _projects = projects; _stock = stock; _timeSheets = timeSheets;
        _hrExpenses = hrExpenses; _hrEmployees = hrEmployees;
    }

    /// <inheritdoc />
    public async Task<SiteAnalyticsReportDto> GetReportAsync(CarrierRef project)
    {
        // The bare id filters the repositories, while the whole CarrierRef is passed to the stock
        // and timesheet services.
        var projectId = project.Id;
        var report = new SiteAnalyticsReportDto { ProjectId = projectId };
        // When no project has this id, the name becomes an empty string instead of null.
        report.ProjectName = await _projects.GetAll().AsNoTracking()
                .Where(p => p.Id == projectId).Select(p => p.Name).FirstOrDefaultAsync() ?? string.Empty;
        // Year is the current calendar year. It restricts only the monthly breakdown, so pieces
        // from other years still count in every total.
        report.Year = DateTime.Today.Year;

        // Coûts — 5 natures, 5 requêtes indépendantes (chacune bornée, aucun produit cartésien).
        report.Costs = new List<AnalyticsNatureDto>(5)
        {
            await SituationsAsync(projectId),
            await StockAsync(project),
            await LaborAsync(project),
            await FeesAsync(projectId),
            await ImputedAsync(projectId)
        };
        // The sum covers pieces of all dates, because each nature's Total already includes every
        // piece it returned.
        report.CostTotal = report.Costs.Sum(n => n.Total);

        // Revenus — ventes clients (lots).
        report.Revenues = new List<AnalyticsNatureDto> { await SalesAsync(projectId) };
        report.RevenueTotal = report.Revenues.Sum(n => n.Total);

        // The margin can be negative: for example, revenue 100000 against costs 130000 gives
        // -30000.
        report.Margin = report.RevenueTotal - report.CostTotal;
        // A zero revenue yields null rather than dividing by zero. For example, margin 50000 on
        // revenue 200000 gives 25.0, rounded to one decimal.
        report.MarginPercent = report.RevenueTotal == 0 ? null : Math.Round(report.Margin / report.RevenueTotal * 100, 1);

        // "Dépenses du mois" : somme mensuelle des coûts de l'année choisie.
        foreach (var piece in report.Costs.SelectMany(n => n.Pieces).Where(p => p.Date.Year == report.Year))
            report.MonthlyCosts[piece.Date.Month - 1] += piece.Amount;

        // At this point MonthlyCosts holds, at index Month - 1, the sum of each cost piece dated
        // in Year. A March piece adds to index 2, so the list needs twelve slots.
        return report;
    }

    /// <summary>Situations validées des bons de commande du projet.</summary>
    private async Task<AnalyticsNatureDto> SituationsAsync(Guid projectId)
    {
        // The inner join first narrows orders to the project, so situations whose purchase order
        // belongs elsewhere drop out. Only Validated situations remain, sorted by date. Each label
        // joins the situation number to the order subject.
        var pieces = await _situations.GetAll().AsNoTracking()
            .Join(_orders.GetAll().AsNoTracking().Where(order => order.ProjectId == projectId),
                situation => situation.PurchaseOrderId, order => order.Id, (situation, order) => new { situation, order })
            .Where(pair => pair.situation.Status == WorkSituationStatus.Validated)
            .OrderBy(pair => pair.situation.Date)
            .Select(pair => new AnalyticsPieceDto
            {
                Id = pair.situation.Id,
                Label = pair.situation.Number + " — " + pair.order.Subject,
                Date = pair.situation.Date,
                Amount = pair.situation.Amount
            })
            .ToListAsync();

        return Nature("Situations", pieces);
    }

    /// <summary>Articles consommés (SiteStockService).</summary>
    private async Task<AnalyticsNatureDto> StockAsync(CarrierRef carrier)
    {
        // Only Consumption movements count. Math.Abs makes each amount positive whatever the sign
        // of Value, so a value of -120 becomes 120. Sorting by date happens in memory after the
        // service returns.
        var pieces = (await _stock.GetMovementsAsync(carrier))
            .Where(movement => movement.Kind == StockMovementKind.Consumption)
            .Select(movement => new AnalyticsPieceDto
            {
                Id = movement.Id, Label = movement.ArticleName, Date = movement.Date,
                Amount = Math.Abs(movement.Value)
            })
            .OrderBy(piece => piece.Date)
            .ToList();
        return Nature("Stock", pieces);
    }

    /// <summary>Temps pointé — fraction de journée × coût journalier à la date.</summary>
    private async Task<AnalyticsNatureDto> LaborAsync(CarrierRef site)
    {
        // Each entry carries a day fraction and the daily cost at its date, so no cost lookup is
        // needed here.
        var entries = await _timeSheets.EntriesAsync(site);

        // Every employee is loaded into an id-to-name map. Trim removes the stray space when a
        // first or last name is empty.
        var employees = await _hrEmployees.GetAll().AsNoTracking()
            .ToDictionaryAsync(employee => employee.Id,
                employee => (employee.FirstName + " " + employee.LastName).Trim());

        // The amount is Fraction times DailyCostAtDate, rounded to two decimals: a half day at 300
        // gives 150. The half-day suffix appears only when Fraction is exactly 0.5. An id missing
        // from the map leaves the name empty. Zero-amount pieces are dropped, and the service's
        // order is kept.
        return Nature("Labor", entries
            .Select(entry => new AnalyticsPieceDto
            {
                Id = entry.Id,
                Label = employees.GetValueOrDefault(entry.EmployeeId, string.Empty)
                        + (entry.Fraction == 0.5m ? " (½ j)" : string.Empty),
                Date = entry.Date,
                Amount = Math.Round(entry.Fraction * entry.DailyCostAtDate, 2)
            })
            .Where(piece => piece.Amount != 0m)
            .ToList());
    }

    /// <summary>Frais chantier — dépenses RH approuvées ou payées liées au projet.</summary>
    private async Task<AnalyticsNatureDto> FeesAsync(Guid projectId)
    {
        // Only Approved or Paid expenses of the project count. Other statuses never reach the cost
        // total.
        var expenses = await _hrExpenses.GetAll().AsNoTracking()
            .Where(expense => expense.ProjectId == projectId
                              && (expense.Status == ExpenseStatus.Approved || expense.Status == ExpenseStatus.Paid))
            .OrderBy(expense => expense.Date)
            .ToListAsync();
        // The same employee map is loaded again, since FeesAsync does not share LaborAsync's
        // dictionary.
        var employees = await _hrEmployees.GetAll().AsNoTracking()
            .ToDictionaryAsync(employee => employee.Id,
                employee => (employee.FirstName + " " + employee.LastName).Trim());

        // The label is the note followed by the employee name, or just the name when the note is
        // null or empty.
        return Nature("Fees", expenses
            .Select(expense => new AnalyticsPieceDto
            {
                Id = expense.Id,
                Label = string.IsNullOrEmpty(expense.Note)
                    ? employees.GetValueOrDefault(expense.EmployeeId, string.Empty)
                    : expense.Note + " — " + employees.GetValueOrDefault(expense.EmployeeId, string.Empty),
                Date = expense.Date,
                Amount = expense.Amount
            })
            .ToList());
    }

    /// <summary>Sorties caisse imputées au projet, hors règlements d'échéances fournisseurs.</summary>
    private async Task<AnalyticsNatureDto> ImputedAsync(Guid projectId)
    {
        // Collects the cash-register line ids that already settled a supplier due. Only payments
        // made through a cashier give an id, hence the null filter before the non-null read.
        var settledBySituation = await _payments.GetAll().AsNoTracking()
            .Where(payment => payment.CashierId != null)
            .Join(_dues.GetAll().AsNoTracking(),
                payment => payment.SupplierPaymentDueId, due => due.Id, (payment, _) => payment.CashierId!.Value)
            .ToListAsync();

        // Keeps outgoing, non-removed cash lines of the project whose id is not in
        // settledBySituation. This stops a due settled through the register from being counted
        // both here and elsewhere. The label falls back from Comment to Reference to a dash, and a
        // null amount counts as zero.
        var pieces = await _cashiers.GetAll().AsNoTracking()
            .Where(cashier => cashier.ProjectId == projectId
                              && cashier.TransactionType == TransactionType.Out
                              && !cashier.IsRemoved
                              && !settledBySituation.Contains(cashier.Id))
            .OrderBy(cashier => cashier.Date)
            .Select(cashier => new AnalyticsPieceDto
            {
                Id = cashier.Id,
                Label = cashier.Comment ?? cashier.Reference ?? "—",
                Date = cashier.Date,
                Amount = cashier.Amount ?? 0m
            })
            .ToListAsync();
        return Nature("Imputed", pieces);
    }

    /// <summary>Ventes clients — lots Apartment / Parking / Premise. Libres exclus.</summary>
    private async Task<AnalyticsNatureDto> SalesAsync(Guid projectId)
    {
        // Apartments reach the project through Floor and Bloc. A lot counts only when a client is
        // set and its status is Reserved or Sold. The amount is Size times Price, so size 80 at
        // price 1500 gives 120000. CreationTime serves as the date.
        var apartments = await _apartments.GetAll().AsNoTracking()
            .Where(apartment => apartment.Floor!.Bloc!.ProjectId == projectId
                                && apartment.ClientId != null
                                && (apartment.Status == ApartmentStatus.Reserved || apartment.Status == ApartmentStatus.Sold))
            .Select(apartment => new AnalyticsPieceDto
            {
                Id = apartment.Id, Label = apartment.Name, Date = apartment.CreationTime,
                Amount = (decimal)apartment.Size * apartment.Price
            })
            .ToListAsync();
        // Parkings and premises link to the project directly. They use TotalPrice, with null
        // counting as zero.
        var parkings = await _parkings.GetAll().AsNoTracking()
            .Where(parking => parking.ProjectId == projectId
                              && parking.ClientId != null
                              && (parking.Status == ParkingStatus.Reserved || parking.Status == ParkingStatus.Sold))
            .Select(parking => new AnalyticsPieceDto
            {
                Id = parking.Id, Label = parking.Name, Date = parking.CreationTime,
                Amount = parking.TotalPrice ?? 0m
            })
            .ToListAsync();
        var premises = await _premises.GetAll().AsNoTracking()
            .Where(premise => premise.ProjectId == projectId
                              && premise.ClientId != null
                              && (premise.Status == PremiseStatus.Reserved || premise.Status == PremiseStatus.Sold))
            .Select(premise => new AnalyticsPieceDto
            {
                Id = premise.Id, Label = premise.Name, Date = premise.CreationTime,
                Amount = premise.TotalPrice ?? 0m
            })
            .ToListAsync();

        // The three lists are merged and sorted by label, not by date, unlike the cost natures.
        return Nature("Sales", apartments.Concat(parkings).Concat(premises).OrderBy(piece => piece.Label).ToList());
    }

    /// <summary>
    /// An empty list gives a Total of zero. The same list instance becomes Pieces, so the total
    /// matches exactly the pieces shown.
    /// </summary>
    private static AnalyticsNatureDto Nature(string key, List<AnalyticsPieceDto> pieces) => new()
    {
        Key = key,
        Total = pieces.Sum(piece => piece.Amount),
        Pieces = pieces
    };
}
