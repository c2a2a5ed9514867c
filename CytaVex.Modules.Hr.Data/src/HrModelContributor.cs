/*
 * Supplies Entity Framework Core model configuration for the HR entities through the
 * IDbModelContributor contract. ConfigureModel applies each entity's indexes, decimal precisions
 * and ignored members to the ModelBuilder it receives. Every index begins with CompanyId, so each
 * uniqueness rule holds within one company.
 */
using CytaVex.Hr;
using CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Modules.Hr.Data;

/// <summary>
/// Configures the HR entities in the shared model: unique and lookup indexes, decimal precisions
/// and computed members that are not mapped.
/// </summary>
public sealed class HrModelContributor : IDbModelContributor
{
    /// <inheritdoc />
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Employee>(b =>
        {
            // Ignored members get no column, so queries that filter on FullName cannot be
            // translated to SQL.
            b.Ignore(employee => employee.FullName);
            // Two employees in the same company cannot share a Number, but employees in different
            // companies can.
            b.HasIndex(employee => new { employee.CompanyId, employee.Number }).IsUnique();
            b.HasIndex(employee => new { employee.CompanyId, employee.Status });
        });

        modelBuilder.Entity<LeaveType>(b =>
        {
            b.HasIndex(type => new { type.CompanyId, type.Name }).IsUnique();
        });

        modelBuilder.Entity<Leave>(b =>
        {
            // Precision 5 with scale 1 allows values up to 9999.9 with one decimal, which is
            // enough for half days such as 2.5.
            b.Property(leave => leave.Days).HasPrecision(5, 1);
            b.Property(leave => leave.RefundedDays).HasPrecision(5, 1);
            b.HasIndex(leave => new { leave.CompanyId, leave.EmployeeId, leave.Status });
        });

        modelBuilder.Entity<ExpenseCategory>(b =>
        {
            b.HasIndex(category => new { category.CompanyId, category.Name }).IsUnique();
        });

        modelBuilder.Entity<ExpensePolicy>(b =>
        {
            // Scale 2 keeps two decimal places, for example 150.75.
            b.Property(policy => policy.JustificationThreshold).HasPrecision(18, 2);
            b.Property(policy => policy.MonthlyCeiling).HasPrecision(18, 2);
        });

        modelBuilder.Entity<Expense>(b =>
        {
            b.Ignore(expense => expense.Carrier);
            b.Property(expense => expense.Amount).HasPrecision(18, 2);
            b.HasIndex(expense => new { expense.CompanyId, expense.EmployeeId, expense.Date });
            b.HasIndex(expense => new { expense.CompanyId, expense.ProjectId });
        });

        modelBuilder.Entity<PublicHoliday>(b =>
        {
            // Each company can have at most one holiday row per date.
            b.HasIndex(holiday => new { holiday.CompanyId, holiday.Date }).IsUnique();
        });

        modelBuilder.Entity<EmployeeRateChange>(b =>
        {
            b.Property(change => change.MonthlySalary).HasPrecision(18, 2);
            b.Property(change => change.DailyCost).HasPrecision(18, 2);
            // CompanyId, EmployeeId and EffectiveFrom index an employee's rate changes in date
            // order.
            b.HasIndex(change => new { change.CompanyId, change.EmployeeId, change.EffectiveFrom });
        });
    }
}
