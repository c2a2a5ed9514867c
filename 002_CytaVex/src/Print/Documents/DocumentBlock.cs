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
