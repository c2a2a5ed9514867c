using Avalonia.Controls.Primitives;

namespace CytaVex.Apps.MVVM.Controls.Ai;

/// <summary>
/// The "read from a document" strip of an editor; its data context is a
/// <see cref="PurchaseDocumentIntake"/>: a button to pick a document, the file read and what the
/// assistant made of it, and a button to drop it.
/// </summary>
public class PurchaseDocumentIntakeView : TemplatedControl
{
}
