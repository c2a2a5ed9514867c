/*
 * Reception kinds. Provisoire and Initial equal Provisional (0), so a stored 0 cannot tell them
 * apart.
 */
namespace CytaVex.Chantier;

public enum ReceptionKind
{
    Provisional = 0,
    Provisoire = Provisional,
    Initial = Provisional,
    Final = 1,
    AchevementTravaux = 2,
}
