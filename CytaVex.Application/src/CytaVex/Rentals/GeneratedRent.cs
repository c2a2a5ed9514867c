using CytaVex.Domain;

namespace CytaVex.Rentals;

/// <summary>
/// Wynik generatora loyer dla jednego miesiąca.
/// </summary>
public readonly record struct GeneratedRent(
	DateTime Period,       
	DateTime DueDate,      
	decimal Amount,        
	bool IsProrated        
);
