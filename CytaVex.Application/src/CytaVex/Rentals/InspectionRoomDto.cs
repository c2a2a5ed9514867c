
/*
 * Carries one inspection room's name, condition, optional note and optional photo reference as
 * plain settable properties.
 */
namespace CytaVex.Rentals;

/// <summary>
/// Lightweight DTO for an inspection room.
/// </summary>
public sealed class InspectionRoomDto
{
    public Guid                 Id          { get; set; }
    /// <summary>
    /// Starts as an empty string rather than null.
    /// </summary>
    public string               Name        { get; set; } = string.Empty;
    public RoomCondition        Condition   { get; set; }
    public string?              Note        { get; set; }
    /// <summary>
    /// Null means no photo file is linked.
    /// </summary>
    public Guid?                PhotoFileId { get; set; }
}
