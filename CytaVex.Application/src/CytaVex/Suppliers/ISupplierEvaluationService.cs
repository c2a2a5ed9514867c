/*
 * Lists and adds supplier evaluations and gives a supplier rating as a nullable int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Suppliers;

public interface ISupplierEvaluationService
{
    Task<List<SupplierEvaluationDto>> GetForSupplierAsync(Guid supplierId);
    Task<SupplierEvaluationDto> AddAsync(SupplierEvaluationDto input);
    Task<int?> RatingAsync(Guid supplierId);
}
