/*
 * Reception states. PendingApproval equals Pending (1), and Validated and Valide equal Signed (2).
 */
namespace CytaVex.Chantier;

public enum ReceptionStatus
{
    Draft = 0,
    Pending = 1,
    PendingApproval = Pending,
    Signed = 2,
    Validated = Signed,
    Valide = Signed,
}
