namespace CytaVex.Enums
{
    public enum ProjectStatus
    {
        InProgress,
        Completed,
        Retarded,
        Archived,

        // Names the project list gives the same values.
        IsCompleted = Completed,
        IsRetarded = Retarded,
        IsArchived = Archived,
    }
}
