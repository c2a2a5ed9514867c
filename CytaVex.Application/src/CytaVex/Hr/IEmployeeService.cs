using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Authorization;
using CytaVex.Cashiers;
using CytaVex.Chantier;

namespace CytaVex.Hr;

/// <summary>
/// Who works for the company, and what a day of their work costs.
///
/// A rate has an effective date: a daily cost, and the monthly salary that produced it.
/// </summary>
public interface IEmployeeService
{
    /// <summary>
    /// Both filters are optional; with neither, every employee is listed.
    /// </summary>
    Task<List<EmployeeDto>> GetEmployeesAsync(EmployeeStatus? status = null, string? search = null);

    /// <summary>One page of employees, queried server-side.</summary>
    Task<PagedEmployeesDto> GetPagedAsync(PagedEmployeesRequestDto input);

    Task<EmployeeDto> GetAsync(Guid id);

    /// <summary>
    /// Creates an employee, or edits one.
    /// </summary>
    Task<EmployeeDto> SaveAsync(SaveEmployeeDto input);

    /// <summary>
    /// Moves an employee to another status, with the exit date and reason where they apply.
    /// </summary>
    Task<EmployeeDto> SetStatusAsync(Guid id, EmployeeStatus status, DateTime? exitedAt = null, string? exitReason = null);

    /// <summary>Records a new rate effective from that day.</summary>
    Task<EmployeeRateDto> AddRateAsync(Guid id, DateTime effectiveFrom, decimal monthlySalary, decimal dailyCost);

    /// <summary>
    /// Every rate recorded for the employee; RateAtAsync picks the one in force on a date.
    /// </summary>
    Task<List<EmployeeRateDto>> GetRatesAsync(Guid id);

    /// <summary>The rate that was in force on a date — the right one for costing past work.</summary>
    Task<EmployeeRateDto?> RateAtAsync(Guid id, DateTime date);
}
