namespace CytaVex.Modularity;

/// <summary>
/// What a Module puts in the shell's navigation.
///
/// The point is not to make adding an entry easier. It is to put the entry next
/// to the code it opens: when the screen moves, the entry has to move with it,
/// and it cannot if it lives in the product's assembly.
/// </summary>
public sealed class MenuContribution
{
    /// <summary>
    /// The ViewModel the entry opens. The shell resolves it and shows its View
    /// inside the content host — keeping this in the SDK means the contribution
    /// does not depend on the UI framework.
    /// </summary>
    public required Type PageViewModelType { get; init; }

    /// <summary>
    /// This is required, like PageViewModelType, so an object initializer that omits it does not
    /// compile.
    /// </summary>
    public required string Text { get; init; }

    /// <summary>
    /// This is optional and may be left null.
    /// </summary>
    public string? IconResourceKey { get; init; }

    /// <summary>
    /// The Permission an admin can grant each Role (see <see cref="PermissionContribution"/>).
    ///
    /// Null means the entry is always shown. Otherwise the shell hides the entry
    /// itself — checking with the same membership the Views consult, so an entry
    /// a shell lets through is one whose screen opens.
    /// </summary>
    public string? RequiredPermission { get; init; }

    /// <summary>
    /// Position within its Category. An entry that sets nothing sits at 0, alongside every other
    /// entry left at the default.
    /// </summary>
    public int Order { get; init; }

    /// <summary>
    /// A grouping used only to order the menu, ordered by <see cref="Order"/>
    /// within the group.
    /// </summary>
    public string? Category { get; init; }

    /// <summary>
    /// Requests the destructive hover treatment on the navigation item.
    /// </summary>
    public bool HasRedHoverBackground { get; init; }
}
