namespace CytaVex.Apps.MVVM.Controls.ViewModels;

/// <summary>
/// What the confirmed action does; it sets the look and the button text of the confirmation.
/// Several names mean the same kind, as the screens name them.
/// </summary>
public enum ConfirmationNature
{
    None,
    Information,
    Info,
    Specific,
    NotImportant,
    Postive,
    Save,
    Close,
    Cancel,
    Warning,
    Negative,
    Danger,
    Destructive,
    Delete,
    DeleteItem,
    Error
}
