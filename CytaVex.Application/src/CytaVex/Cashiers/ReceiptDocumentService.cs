/*
 * Turns one ledger entry into a rendered receipt or voucher document. BuildAsync loads the entry
 * with its subject label. ModelAsync then assembles a ReceiptDocument: it splits the amount into
 * net, VAT and stamp duty and resolves the counterparty, property and cheque deposit through the
 * lookup services and repositories. The renderer produces the "receipt" template in French, under
 * a file name taken from the reference or else the date. OpenAsync runs the same build and hands
 * the result to the document output. The static key methods map enum values to translator keys and
 * fall back to one default key for any value they do not list.
 */
using System.Globalization;

using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print;
using CytaVex.Print.Documents;
using CytaVex.Projects.Units;

using Microsoft.EntityFrameworkCore;

namespace CytaVex.Cashiers
{
    /// <summary>
    /// Builds and presents the receipt/voucher (pièce comptable) PDF from a ledger entry, produced on demand.
    /// </summary>
    public class ReceiptDocumentService : AppServiceBase, IReceiptDocumentService
    {
        /// <summary>
        /// Culture for every amount formatted with N2 on the voucher, so the total and the
        /// breakdown lines share one number format.
        /// </summary>
        private static readonly CultureInfo Money = FrenchTypography.French;

        private readonly IRepository<Cashier, Guid> _cashiers;
        private readonly IRepository<ChequeDeposit, Guid> _deposits;
        /// <summary>
        /// Resolve display names for the counterparty and the unit; their results only fill labels
        /// and never change an amount.
        /// </summary>
        private readonly ICashierPartyLookupService _parties;
        private readonly IUnitLookupService _units;
        private readonly IDocumentRenderer _renderer;
        private readonly IDocumentOutput _output;

        public ReceiptDocumentService(IRepository<Cashier, Guid> cashiers, IRepository<ChequeDeposit, Guid> deposits,
            ICashierPartyLookupService parties, IUnitLookupService units, IDocumentRenderer renderer, IDocumentOutput output,
            ICurrentUser currentUser, ICurrentCompany currentCompany) : base(currentUser, currentCompany)
        {
            _cashiers = cashiers;
            _deposits = deposits;
            _parties = parties;
            _units = units;
            _renderer = renderer;
            _output = output;
        }

        /// <summary>
        /// The document is rebuilt on each call; nothing is kept between calls.
        /// </summary>
        public async Task OpenAsync(Guid cashierId) => await _output.OpenAsync(await BuildAsync(cashierId));

        public async Task<DocumentResult> BuildAsync(Guid cashierId)
        {
            // The read is not tracked. CashierName is included because the model takes its label
            // as MovementLabel. An unknown id throws AppException, so no empty voucher is
            // rendered.
            Cashier receipt = await _cashiers.GetAll().AsNoTracking().Include(c => c.CashierName).FirstOrDefaultAsync(c => c.Id == cashierId)
                ?? throw new AppException("Receipt not found.");

            var model = await ModelAsync(receipt);
            return await _renderer.RenderAsync("receipt", model, Language.Fr, FileName(receipt));
        }

        /// <summary>The document model: which voucher this is, the counterparty, the property, the money breakdown and, where known, the cheque deposit.</summary>
        private async Task<ReceiptDocument> ModelAsync(Cashier receipt)
        {
            // A missing amount counts as zero. A negative stamp duty is raised to zero, so it can
            // never add to the net. VAT is computed on what is left after the duty, and net is
            // what remains after both: a total of 1 010 with a duty of 10 passes 1 000 to VatOn,
            // and net is 1 000 minus that VAT.
            decimal total = receipt.Amount ?? decimal.Zero;
            int vatRate = receipt.VatRate;
            decimal stampDuty = Math.Max(decimal.Zero, receipt.StampDuty);
            decimal vat = CashierPostingService.VatOn(total - stampDuty, vatRate);
            decimal net = total - stampDuty - vat;

            // An entry that collects money is read from the receipt's side; one that pays it out, from the payer's side.
            bool received = receipt.TransactionType is TransactionType.Income or TransactionType.InitialBalance or TransactionType.Withdrawal;
            (CashierEntityType counterpartyType, string? counterparty) = await CounterpartyAsync(receipt);
            (CashierPropertyType propertyType, string? propertyName, string? projectName) = await PropertyAsync(receipt);

            // Each kind key is left null when its matching name is missing, so the template gets
            // both the name and its key, or neither.
            return new ReceiptDocument
            {
                KindKey = received ? "receipt_in" : "receipt_out",
                NatureKey = NatureKey(receipt.TransactionType),
                MeansKey = MeansKey(receipt.CashierType),
                Reference = receipt.Reference,
                Date = FrenchTypography.ShortDate(receipt.Date),
                Counterparty = counterparty,
                CounterpartyKey = counterparty is null ? null : CounterpartyKey(counterpartyType),
                MovementLabel = receipt.CashierName?.Name,
                PropertyLabel = propertyName,
                PropertyKindKey = propertyName is null ? null : PropertyKindKey(propertyType),
                ProjectName = string.IsNullOrWhiteSpace(projectName) ? null : projectName,
                DepositNumber = await DepositNumberAsync(receipt.ChequeDepositId),
                Subject = receipt.Comment,
                Breakdown = Breakdown(net, vat, vatRate, stampDuty),
                Total = total.ToString("N2", Money),
                TotalInWords = MoneyConverter.ConvertToText(total, "fr"),
            };
        }

        /// <summary>The money lines. HT and TVA only appear when the entry carries VAT; the duty line only when a stamp duty was charged.</summary>
        private static List<DocumentLine> Breakdown(decimal net, decimal vat, int vatRate, decimal stampDuty)
        {
            var lines = new List<DocumentLine>();
            // With VAT and duty both at zero the list stays empty and only the total shows. With a
            // rate of 19 the VAT line reads "TVA 19 %".
            if (vat > decimal.Zero)
            {
                lines.Add(new DocumentLine("net_amount", null, net.ToString("N2", Money)));
                lines.Add(new DocumentLine(null, $"TVA {vatRate} %", vat.ToString("N2", Money)));
            }

            if (stampDuty > decimal.Zero)
            {
                lines.Add(new DocumentLine("stamp_duty", null, stampDuty.ToString("N2", Money)));
            }

            return lines;
        }

        /// <summary>The counterparty and its kind.</summary>
        private async Task<(CashierEntityType, string?)> CounterpartyAsync(Cashier receipt)
        {
            // There is no counterparty when the kind is absent or Undefined or the id is missing.
            // The same holds when the lookup returns a blank name, which keeps a key from showing
            // without a name.
            if (receipt.EntityType is not CashierEntityType kind || kind == CashierEntityType.Undefined || receipt.EntityId is not Guid id)
            {
                return (CashierEntityType.Undefined, null);
            }

            string? name = await _parties.NameAsync(kind, id);
            return string.IsNullOrWhiteSpace(name) ? (CashierEntityType.Undefined, null) : (kind, name);
        }

        /// <summary>The property the entry concerns and the project around it. A project-level entry has no unit; its own name is then the project's.</summary>
        private async Task<(CashierPropertyType, string?, string?)> PropertyAsync(Cashier receipt)
        {
            // A missing kind or id means no property, and no project name either.
            if (receipt.PropertyType is not CashierPropertyType kind || receipt.PropertyId is not Guid id)
            {
                return (CashierPropertyType.Undefined, null, null);
            }

            UnitSummaryDto? unit = await _units.GetAsync(kind, id);
            // A Project-kind entry passes no project name, so the project appears only as the
            // property label. Other kinds carry the unit's project name. A unit that is not found,
            // or has a blank name, yields Undefined with no labels.
            return Named(kind, unit?.Name, kind == CashierPropertyType.Project ? null : unit?.ProjectName);
        }

        private static (CashierPropertyType, string?, string?) Named(CashierPropertyType kind, string? name, string? projectName) =>
            string.IsNullOrWhiteSpace(name) ? (CashierPropertyType.Undefined, null, null) : (kind, name, projectName);

        private async Task<string?> DepositNumberAsync(Guid? depositId)
        {
            // A missing deposit link, or an id that matches no deposit row, leaves DepositNumber
            // null.
            if (depositId is not Guid id)
            {
                return null;
            }

            ChequeDeposit? deposit = await _deposits.GetAll().AsNoTracking().FirstOrDefaultAsync(candidate => candidate.Id == id);
            return deposit?.Number;
        }

        /// <summary>
        /// A blank reference falls back to the entry date in yyyy-MM-dd form, so two unreferenced
        /// entries on the same day get the same file name.
        /// </summary>
        private static string FileName(Cashier receipt) => string.IsNullOrWhiteSpace(receipt.Reference)
            ? $"recu-{receipt.Date:yyyy-MM-dd}"
            : $"recu-{receipt.Reference}";

        /// <summary>Translator key for the voucher's nature.</summary>
        public static string NatureKey(TransactionType type) => type switch
        {
            TransactionType.Income => "income",
            TransactionType.Expense => "expense",
            TransactionType.InitialBalance => "initial",
            TransactionType.Debt => "debt",
            TransactionType.Deposit => "deposit_kind",
            TransactionType.Withdrawal => "withdrawal",
            _ => "income",
        };

        /// <summary>Translator key for the means of payment.</summary>
        public static string MeansKey(CashierType type) => type switch
        {
            CashierType.Cash => "cash",
            CashierType.Cheque => "cheque",
            _ => "transfer",
        };

        /// <summary>Translator key for the counterparty's kind.</summary>
        public static string CounterpartyKey(CashierEntityType type) => type switch
        {
            CashierEntityType.Client => "client",
            CashierEntityType.Supplier => "supplier",
            CashierEntityType.Employee => "employee",
            _ => "counterparty",
        };

        /// <summary>Translator key for the kind of property the entry concerns.</summary>
        public static string PropertyKindKey(CashierPropertyType type) => type switch
        {
            CashierPropertyType.Parking => "unit_parking",
            CashierPropertyType.Premise => "unit_premise",
            CashierPropertyType.Project => "unit_project",
            CashierPropertyType.Listing => "unit_listing",
            _ => "unit_apartment",
        };
    }
}
