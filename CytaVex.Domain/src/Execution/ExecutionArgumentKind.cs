namespace CytaVex.Execution;

/// <summary>
/// What kind of value an argument expects. The launcher renders the field
/// accordingly, a record picker for <see cref="Record"/>, a text box for
/// <see cref="Text"/>, a number box for <see cref="Number"/>.
/// </summary>
public enum ExecutionArgumentKind
{
    /// <summary>
    /// Record needs a record picker, so the launcher must know the record type.
    /// </summary>
    Record,
    Text,
    Number,

    /// <summary>
    /// A date, the picker only takes a day.
    /// </summary>
    Date,

    /// <summary>
    /// A month (1-12).
    /// </summary>
    Month,

    /// <summary>
    /// A year. The companion of a month for a period that also picks one.
    /// </summary>
    Year,
}
