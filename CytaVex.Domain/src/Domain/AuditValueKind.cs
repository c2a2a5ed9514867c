namespace CytaVex.Domain;

/// <summary>
/// Kinds of the values the activity log stores for a changed field.
/// </summary>
public static class AuditValueKind
{
    /// <summary>
    /// An enum value, stored by name; the kind names the enum type, e.g. "enum:LeaseStatus".
    /// </summary>
    public static string OfEnum(string enumTypeName) => "enum:" + enumTypeName;
}
