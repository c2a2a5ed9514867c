/*
 * Kinds of warranty, stored as the fixed values 0 to 2.
 */
namespace CytaVex.Chantier;

public enum WarrantyKind
{
    ParfaitAchevement = 0,
    BiennaleFonctionnement = 1,
    Decennale = 2,
}
