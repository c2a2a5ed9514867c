/*
 * The numeric values do not follow the names' order: Normal is 0, Low 1, High 2, and Important
 * equals High.
 */
namespace CytaVex.Chantier;

public enum ConstructionTaskPriority
{
    Normal = 0,
    Low = 1,
    High = 2,
    Important = High,
}
