using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Formatting;

using Microsoft.EntityFrameworkCore;

namespace CytaVex.Cashiers
{
    /// <summary>
    /// Computes the <em>droit de timbre</em> on a cash settlement from the company's rate, minimum and maximum. Nothing is computed
    /// when the company has it switched off.
    /// </summary>
    public class StampDutyService : AppServiceBase, IStampDutyService
    {
        private readonly IRepository<Company.Company, Guid> _companies;

        public StampDutyService(IRepository<Company.Company, Guid> companies, ICurrentUser currentUser, ICurrentCompany currentCompany)
            : base(currentUser, currentCompany) => _companies = companies;

        /// <inheritdoc />
        public async Task<StampDutyDto> ComputeAsync(decimal amount, CashierType paidBy)
        {
            // Without a current company, every setting falls back to off or zero and nothing is
            // computed.
            Guid? companyId = CurrentCompany.CompanyId;
            Company.Company? company = companyId is Guid id
                ? await _companies.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == id)
                : null;

            var duty = new StampDutyDto
            {
                IsEnabled = company?.CollectsStampDuty ?? false,
                Rate = company?.StampDutyRate ?? 0m,
                Minimum = company?.StampDutyMinimum ?? 0m,
                Maximum = company?.StampDutyMaximum ?? 0m,
            };

            if (!duty.IsEnabled)
            {
                duty.Explanation = "Le droit de timbre n'est pas activé pour cette société.";
                return duty;
            }

            // Checked after the enabled flag, so a disabled company always explains that first,
            // even for cheques.
            if (paidBy != CashierType.Cash)
            {
                duty.Explanation = "Le droit de timbre ne s'applique qu'aux règlements en espèces.";
                return duty;
            }

            // Zero or negative amounts carry no duty; Amount keeps its default.
            if (amount <= decimal.Zero)
            {
                duty.Explanation = "Aucun montant à timbrer.";
                return duty;
            }

            // Rounded to cents away from zero before clamping. Example: 1 234,50 at 0,25 % gives
            // 3,08625, rounded to 3,09, then held between minimum and maximum. A maximum left at
            // zero means no cap, so only the minimum applies.
            decimal rounded = Math.Round(amount * duty.Rate / 100m, 2, MidpointRounding.AwayFromZero);
            decimal computed = duty.Maximum > decimal.Zero
                ? Math.Clamp(rounded, duty.Minimum, duty.Maximum)
                : Math.Max(rounded, duty.Minimum);
            duty.Amount = computed;
            // The explanation restates the inputs, not the clamped result, in French number
            // format.
            duty.Explanation = string.Format(FrenchTypography.French, "{0:0.##} % de {1:N2}, minimum {2:N2}, maximum {3:N2}.",
                duty.Rate, amount, duty.Minimum, duty.Maximum);

            return duty;
        }
    }
}
