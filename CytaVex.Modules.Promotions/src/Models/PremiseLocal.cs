/*
 * Editable premise data; Name and Size carry Required for validation, status starts Available, and
 * payment type, client and total price stay null until assigned.
 */
using System.ComponentModel.DataAnnotations;
using CytaVex.Enums;
using CytaVex.Projects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Promotions.Models;

public class PremiseLocal : ReactiveObject
{
    public PremiseLocal()
    {
      Status = Status.Available;  
    }
    
    public Guid Id { get; set; }

    [Reactive, Required]
    public string Name { get; set; }
    
    [Reactive, Required]
    public int? Size { get; set; }
    
    [Reactive] 
    public Status Status { get; set; }
    
    [Reactive] 
    public PaymentType? PaymentType { get; set; }
    
    [Reactive] 
    public Guid? ClientId { get; set; }
    
    [Reactive] 
    public decimal? TotalPrice { get; set; }
    
}
