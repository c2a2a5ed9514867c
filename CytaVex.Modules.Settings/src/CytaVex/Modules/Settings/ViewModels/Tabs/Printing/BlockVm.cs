using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Layout;
using Avalonia.Media;
using CytaVex.Print.Documents;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

/// <summary>Undo/redo history of serialized block states.</summary>
/// <remarks>
/// <see cref="Record"/> pushes the previous state only when the gesture tag changes, so a run of
/// edits with the same gesture forms a single undo step. At most 60 steps are kept (the oldest is
/// dropped), and a new step clears the redo stack. <see cref="Undo"/> and <see cref="Redo"/>
/// reset the gesture tag.
/// </remarks>
public sealed class BlockHistory {
    private const int Depth = 60;
    private readonly LinkedList<string> _past = new();
    private readonly Stack<string> _future = new();
    private string _gesture = string.Empty;

    public BlockHistory(string state)
        => Current = state;

    public string Current { get; private set; }

    public bool CanUndo => _past.Count > 0;

    public bool CanRedo => _future.Count > 0;

    public bool Record(string state, string gesture) {
        // An unchanged state is ignored entirely and returns false. Neither the gesture tag nor
        // the redo stack is affected.
        if (state == Current) {
            return false;
        }
        var pushed = false;
        // The previous state becomes a new undo step only when the gesture tag changes. With the
        // same tag, only Current moves forward, so undo returns to the state from before the whole
        // run.
        if (gesture != _gesture) {
            _past.AddLast(Current);
            // The past list is capped at Depth. On the 61st push the oldest state is dropped, so
            // the list never holds more than 60.
            if (_past.Count > Depth) {
                _past.RemoveFirst();
            }
            // A new undo step always discards the redo branch.
            _future.Clear();
            _gesture = gesture;
            pushed = true;
        }
        Current = state;
        // True only when this call opened a new undo step.
        return pushed;
    }

    public string? Undo() {
        var node = _past.Last;
        if (node is null) {
            return null;
        }
        _past.RemoveLast();
                _future.Push(Current);
                Current = node.Value;
                // The tag is cleared so that the next edit always opens a fresh step, even if it
                // uses the same gesture as before the undo.
                _gesture = string.Empty;
                return Current;
    }

    public string? Redo() {
        if (_future.Count == 0) {
            return null;
        }
        // This needs no Depth check. Every redo entry came from an undo that removed one past
        // entry, so the count cannot go above 60.
        _past.AddLast(Current);
        Current = _future.Pop();
        _gesture = string.Empty;
        return Current;
    }
}

/// <summary>Base of the editable block view-models; one per <see cref="DocumentBlock"/> variant.</summary>
public abstract class BlockVm : ReactiveObject {
    /// <summary>True while this block is the selected one.</summary>
    [Reactive]
    public bool IsSelected { get; set; }

    /// <summary>Resource key of this block's type label ("Heading", "Paragraph", ...).</summary>
    public abstract string KindKey { get; }

    public abstract DocumentBlock ToBlock();

    /// <summary>Reconstructs the editable view-model of a stored block (e.g. for an undo step).</summary>
    /// <remarks>Exhaustive over the <see cref="DocumentBlock"/> variants; an unrecognized type falls back to a paragraph.</remarks>
    public static BlockVm From(DocumentBlock block) => block switch {
        HeadingBlock h => new HeadingBlockVm { Text = h.Text, Align = h.Align },
        ParagraphBlock p => new ParagraphBlockVm { Text = p.Text, Align = p.Align, Muted = p.Muted },
        FieldsBlock f => new FieldsBlockVm(f.Rows),
        TableBlock t => new TableBlockVm(t),
        ImageBlock i => new ImageBlockVm { Name = i.Name, MaxHeight = i.MaxHeight, Align = i.Align },
        SpacerBlock s => new SpacerBlockVm { Height = s.Height },
        PageBreakBlock => new PageBreakBlockVm(),
        SignatureBlock s => new SignatureBlockVm(s.Captions),
        RawBlock r => new RawBlockVm { Liquid = r.Liquid },
        _ => new ParagraphBlockVm()
    };
}

/// <summary>Blocks whose text carries a maintainable left/center/right alignment.</summary>
public abstract class AlignedBlockVm : BlockVm {
    /// <summary>
    /// TextAlignment is computed from Align, so it is raised here whenever Align changes.
    /// WhenAnyValue also fires once when the subscription starts.
    /// </summary>
    protected AlignedBlockVm()
        => this.WhenAnyValue(vm => vm.Align).Subscribe(_ => {
            this.RaisePropertyChanged(nameof(TextAlignment));
            this.RaisePropertyChanged(nameof(BoxAlignment));
        });

    /// <summary>Left / center / right paragraph alignment maintainable in the properties panel.</summary>
    [Reactive]
    public BlockAlign Align { get; set; }

    /// <summary>Alignment of the text inside the block.</summary>
    public TextAlignment TextAlignment => Align switch {
        BlockAlign.Center => TextAlignment.Center,
        BlockAlign.Right => TextAlignment.Right,
        _ => TextAlignment.Left
    };

    /// <summary>Horizontal alignment of the block itself.</summary>
    public HorizontalAlignment BoxAlignment => Align switch {
        BlockAlign.Center => HorizontalAlignment.Center,
        BlockAlign.Right => HorizontalAlignment.Right,
        _ => HorizontalAlignment.Left
    };

    /// <summary>Cycles the alignment: left → center → right → left.</summary>
    public void NextAlignment() => Align = Align switch {
        BlockAlign.Left => BlockAlign.Center,
        BlockAlign.Center => BlockAlign.Right,
        _ => BlockAlign.Left
    };
}

/// <summary>Editable heading block.</summary>
public class HeadingBlockVm : AlignedBlockVm {
    public override string KindKey => "BlockHeading";
    [Reactive]
    public string Text { get; set; }
    public override DocumentBlock ToBlock() => new HeadingBlock(Text, Align);
    public HeadingBlockVm() => Text = string.Empty;
}

/// <summary>Editable paragraph block; can be set muted.</summary>
public class ParagraphBlockVm : AlignedBlockVm {
    public override string KindKey => "BlockParagraph";
    [Reactive]
    public string Text { get; set; }
    [Reactive]
    public bool Muted { get; set; }
    public override DocumentBlock ToBlock() => new ParagraphBlock(Text, Align, Muted);
    public ParagraphBlockVm() => Text = string.Empty;
}

/// <summary>One label/value field row in the editor; rows are editable, addable and removable.</summary>
public class FieldRowVm : ReactiveObject {
    public FieldRowVm(BlockVm owner) {
        Owner = owner;
        Label = string.Empty;
        Value = string.Empty;
    }

    /// <summary>The block that owns this row.</summary>
    public BlockVm Owner { get; }

    [Reactive]
    public string Label { get; set; }
    [Reactive]
    public string Value { get; set; }
}

/// <summary>Editable key/value block rendered as the document's two-column field list.</summary>
public class FieldsBlockVm : BlockVm {
    public FieldsBlockVm(System.Collections.Generic.IReadOnlyList<FieldRow>? rows = null) {
        // A null list is treated as empty.
        Rows = new ObservableCollection<FieldRowVm>((rows ?? []).Select(row =>
            new FieldRowVm(this) { Label = row.Label, Value = row.Value }));
        // There is always at least one row to edit. RemoveRow and RemoveLastRow keep that minimum.
        if (Rows.Count == 0) {
            Rows.Add(new FieldRowVm(this));
        }
    }

    public override string KindKey => "BlockFields";

    /// <summary>The mutable rows the properties panel binds to.</summary>
    public ObservableCollection<FieldRowVm> Rows { get; }

    public void AddRow() => Rows.Add(new FieldRowVm(this));

    public void RemoveRow(FieldRowVm row) {
        if (Rows.Count > 1) {
            Rows.Remove(row);
        }
    }

    public void RemoveLastRow() {
        if (Rows.Count > 1) {
            Rows.RemoveAt(Rows.Count - 1);
        }
    }

    public override DocumentBlock ToBlock()
        => new FieldsBlock(Rows.Select(row => new FieldRow(row.Label, row.Value)).ToList());
}

/// <summary>One editable header cell or body cell of a <see cref="TableBlockVm"/>.</summary>
public class CellVm : ReactiveObject {
    public CellVm(BlockVm owner) {
        Owner = owner;
        Text = string.Empty;
    }

    /// <summary>The block that owns this cell.</summary>
    public BlockVm Owner { get; }

    [Reactive]
    public string Text { get; set; }
}

/// <summary>One editable body row of a <see cref="TableBlockVm"/>.</summary>
public class TableRowVm : ReactiveObject {
    public TableRowVm(BlockVm owner, System.Collections.Generic.IEnumerable<string> cells)
        => Cells = new ObservableCollection<CellVm>(cells.Select(cell => new CellVm(owner) { Text = cell }));

    public ObservableCollection<CellVm> Cells {
        get;
    }
}

/// <summary>
/// Editable table block. The column count is fixed by the header row: body rows carry one cell
/// per header, and columns are applied by adding or removing at the right edge, so every row
/// always has exactly <c>Headers.Count</c> cells.
/// </summary>
public class TableBlockVm : BlockVm {
    public TableBlockVm(TableBlock? block = null) {
        RepeatOver = string.Empty;
        RowAlias = "line";
        // With no stored block, the table starts with two empty header cells, which means two
        // columns.
        Headers = new ObservableCollection<CellVm>((block?.Headers ?? ["", ""]).Select(header =>
            new CellVm(this) { Text = header }));
        // Body rows are taken exactly as stored, one cell per stored string.
        Rows = new ObservableCollection<TableRowVm>((block?.Rows ?? []).Select(row =>
            new TableRowVm(this, row)));
        RepeatOver = block?.RepeatOver ?? string.Empty;
        RowAlias = block?.RowAlias ?? "line";
        this.WhenAnyValue(vm => vm.RepeatOver).Subscribe(_ => this.RaisePropertyChanged(nameof(Repeats)));
        // This must run after Headers is filled, because AddRow creates one cell per header. Run
        // earlier, it would add a row with no cells.
        if (Rows.Count == 0) {
            AddRow();
        }
    }

    public override string KindKey => "BlockTable";

    /// <summary>The header row (header text doubles as the column label).</summary>
    public ObservableCollection<CellVm> Headers {
        get;
    }

    /// <summary>The body rows.</summary>
    public ObservableCollection<TableRowVm> Rows {
        get;
    }

    /// <summary>Bound collection name; empty means a static table.</summary>
    [Reactive]
    public string RepeatOver { get; set; }

    /// <summary>Loop variable name of a repeating table.</summary>
    [Reactive]
    public string RowAlias { get; set; }

    /// <summary>True when the properties panel should show the collection pickers.</summary>
    public bool Repeats => !string.IsNullOrWhiteSpace(RepeatOver);

    /// <summary>Appends a body row with one empty cell per header.</summary>
    public void AddRow() => Rows.Add(new TableRowVm(this, Headers.Select(_ => string.Empty)));

    /// <summary>Removes a body row (keeps at least one).</summary>
    public void RemoveRow(TableRowVm row) {
        // A table always keeps at least one body row. Removing the only row does nothing.
        if (Rows.Count > 1) {
            Rows.Remove(row);
        }
    }

    /// <summary>Removes the last body row (keeps at least one).</summary>
    public void RemoveLastRow() {
        if (Rows.Count > 1) {
            Rows.RemoveAt(Rows.Count - 1);
        }
    }

    /// <summary>
    /// Adds a column at the right edge: one extra header plus one empty cell in every body row,
    /// so every row keeps the same width.
    /// </summary>
    public void AddColumn() {
        Headers.Add(new CellVm(this));
        foreach (var row in Rows) {
            row.Cells.Add(new CellVm(this));
        }
    }

    /// <summary>
    /// Drops the last column (header plus matching cell in every body row), keeping at least
    /// one.
    /// </summary>
    public void RemoveColumn() {
        if (Headers.Count <= 1) {
            return;
        }
        // The header is removed first, then the last cell of each row. Both steps must happen to
        // keep every row the same width as the header row.
        Headers.RemoveAt(Headers.Count - 1);
        foreach (var row in Rows) {
            // This guards against a body row that already has no cells, which can happen with
            // stored rows that are shorter than the header row.
            if (row.Cells.Count > 0) {
                row.Cells.RemoveAt(row.Cells.Count - 1);
            }
        }
    }

    public override DocumentBlock ToBlock() => new TableBlock(
        Headers.Select(header => header.Text).ToList(),
        Rows.Select(row => row.Cells.Select(cell => cell.Text).ToList()).ToList(),
        string.IsNullOrWhiteSpace(RepeatOver) ? null : RepeatOver.Trim(),
        string.IsNullOrWhiteSpace(RowAlias) ? null : RowAlias.Trim());
}

/// <summary>Editable image block referencing a named asset.</summary>
public class ImageBlockVm : AlignedBlockVm {
    public override string KindKey => "BlockImage";
    [Reactive]
    public string Name { get; set; }
    [Reactive]
    public int MaxHeight { get; set; }
    public override DocumentBlock ToBlock() => new ImageBlock(Name, MaxHeight, Align);
    public ImageBlockVm() {
        // A new image block starts with the asset name "logo" and a maximum height of 60.
        Name = "logo";
        MaxHeight = 60;
    }
}

/// <summary>Editable empty vertical gap of a given height.</summary>
public class SpacerBlockVm : BlockVm {
    public override string KindKey => "BlockSpacer";
    [Reactive]
    public int Height { get; set; }
    public override DocumentBlock ToBlock() => new SpacerBlock(Height);
    /// <summary>
    /// A new spacer starts with a height of 18.
    /// </summary>
    public SpacerBlockVm() => Height = 18;
}

/// <summary>Explicit page break; has no editable properties.</summary>
public class PageBreakBlockVm : BlockVm {
    public override string KindKey => "BlockPageBreak";

    public override DocumentBlock ToBlock() => new PageBreakBlock();
}
