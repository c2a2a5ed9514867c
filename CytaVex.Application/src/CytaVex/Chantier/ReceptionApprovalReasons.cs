namespace CytaVex.Chantier;

/// <summary>
/// Why a final reception was signed; the value is the text key the act prints.
/// </summary>
public static class ReceptionApprovalReasons
{
    /// <summary>Signed with no open reserve left on the site.</summary>
    public const string NoOpenReserve = "ReceptionNoOpenReserve";
}
