using System.Text.Json.Serialization;

namespace CytaVex.Print.Documents;

/// <summary>
/// One thing a person can stack on a page.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(HeadingBlock), "heading")]
[JsonDerivedType(typeof(ParagraphBlock), "paragraph")]
[JsonDerivedType(typeof(FieldsBlock), "fields")]
[JsonDerivedType(typeof(TableBlock), "table")]
[JsonDerivedType(typeof(ImageBlock), "image")]
[JsonDerivedType(typeof(SpacerBlock), "spacer")]
[JsonDerivedType(typeof(PageBreakBlock), "page-break")]
[JsonDerivedType(typeof(SignatureBlock), "signature")]
[JsonDerivedType(typeof(RawBlock), "raw")]
public abstract record DocumentBlock;

/// <summary>
/// Blocks are stored as JSON tagged by "kind". The tag names above must stay as they are, or saved
/// Blocks no longer read back.
/// </summary>
public sealed record HeadingBlock(string Text, BlockAlign Align = BlockAlign.Left) : DocumentBlock;

/// <summary>
/// Leaving out alignment and Muted gives a plain left-aligned paragraph.
/// </summary>
public sealed record ParagraphBlock(string Text, BlockAlign Align = BlockAlign.Left, bool Muted = false) : DocumentBlock;

public sealed record FieldRow(string Label, string Value);

public sealed record FieldsBlock(IReadOnlyList<FieldRow> Rows) : DocumentBlock;

/// <summary>
/// A table: a header row and body rows of cells. With RepeatOver set, the body rows repeat once
/// per item of that collection, each item named RowAlias.
/// </summary>
public sealed record TableBlock(IReadOnlyList<string> Headers, IReadOnlyList<IReadOnlyList<string>> Rows,
    string? RepeatOver = null, string? RowAlias = null) : DocumentBlock;

/// <summary>
/// An image of the company's library (images.Name), at most MaxHeight pixels high.
/// </summary>
public sealed record ImageBlock(string Name, int MaxHeight, BlockAlign Align = BlockAlign.Left) : DocumentBlock;

/// <summary>Empty vertical space, Height pixels high.</summary>
public sealed record SpacerBlock(int Height) : DocumentBlock;

/// <summary>The rest goes on the next page.</summary>
public sealed record PageBreakBlock : DocumentBlock;

/// <summary>
/// Signature places side by side, one per caption (one or two).
/// </summary>
public sealed record SignatureBlock(IReadOnlyList<string> Captions) : DocumentBlock;

/// <summary>
/// Template text kept exactly as written (Liquid and HTML the blocks do not describe).
/// </summary>
public sealed record RawBlock(string Liquid) : DocumentBlock;
