/*
 * Drives the block editor for one printable document template identified by Key. OnLoadAsync
 * fetches the blocks, tag groups and images for the current UI language and seeds a BlockHistory
 * with the serialized starting state. Every editing command changes Blocks and then calls Record,
 * which pushes a new serialized snapshot. Undo and redo hand a snapshot back to Restore, which
 * rebuilds the blocks while _restoring keeps that rebuild from being recorded. CanUndo and CanRedo
 * mirror the history and enable the matching commands, and saving sends the blocks to the template
 * service and shows the problems it returns.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Enums;
using CytaVex.Print.Documents;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

/// <summary>
/// The block editor of one printable document: its blocks, the selected one, moves, undo and
/// redo over <see cref="BlockHistory"/>, and saving through the template service, which answers
/// with the problems it found.
/// </summary>
public class DocumentTemplateEditorViewModel : LazyLoadedViewModelBase
{
    private readonly IDocumentTemplateService _templates;
    /// <summary>
    /// Placeholder until OnLoadAsync replaces it with a history seeded from the loaded blocks.
    /// </summary>
    private BlockHistory _history = new(string.Empty);
    /// <summary>
    /// True only while Restore rebuilds the blocks, so Record ignores calls made during that
    /// rebuild.
    /// </summary>
    private bool _restoring;

    public DocumentTemplateEditorViewModel(IDocumentTemplateService templates, string key, string name)
    {
        _templates = templates;
        Key = key;
        Name = name;
        SelectBlockCommand = ReactiveCommand.Create<BlockVm>(Select);
        // The command can run only while CanUndo is true; RaiseHistory keeps that property in step
        // with the history.
        UndoCommand = ReactiveCommand.Create(() => Restore(_history.Undo()), this.WhenAnyValue(x => x.CanUndo));
        RedoCommand = ReactiveCommand.Create(() => Restore(_history.Redo()), this.WhenAnyValue(x => x.CanRedo));
        SaveCommand = ReactiveCommand.CreateFromTask(async () => { await SaveAsync(); });
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<DocumentTemplateEditorViewModel>(null));
        // IndexOf is evaluated for each bound. On the first block the target is -1 and on the last
        // it equals Blocks.Count, and MoveBlock rejects both.
        MoveUpCommand = ReactiveCommand.Create<BlockVm>(block => MoveBlock(Blocks.IndexOf(block), Blocks.IndexOf(block) - 1));
        MoveDownCommand = ReactiveCommand.Create<BlockVm>(block => MoveBlock(Blocks.IndexOf(block), Blocks.IndexOf(block) + 1));
        DeleteBlockCommand = ReactiveCommand.Create<BlockVm>(block =>
        {
            // Remove returns false for a block no longer in the list, and then no undo step is
            // recorded.
            if (Blocks.Remove(block)) Record("delete");
        });
        InsertTagCommand = ReactiveCommand.Create<DocumentTag>(InsertTag);
        InsertImageCommand = ReactiveCommand.Create<string>(name => AddBlock(new ImageBlockVm { Name = name }));
        // The table gets the group's tag names as its first list and a single list of their
        // expressions as its second, along with the group's RepeatOver and RowAlias.
        InsertTableForCommand = ReactiveCommand.Create<DocumentTagGroupVm>(group => AddBlock(new TableBlockVm(new TableBlock(
            group.Group.Tags.Select(tag => tag.Name).ToList(),
            [group.Group.Tags.Select(tag => tag.Expression).ToList()],
            group.Group.RepeatOver, group.Group.RowAlias))));
        BeginLoading();
    }

    public string Key { get; }
    public string Name { get; }

    [Reactive] public ObservableCollection<BlockVm> Blocks { get; private set; } = [];
    [Reactive] public BlockVm? SelectedBlock { get; private set; }
    [Reactive] public IReadOnlyDictionary<string, string> TagNames { get; private set; } = new Dictionary<string, string>();
    [Reactive] public IReadOnlyList<DocumentTagGroup> Tags { get; private set; } = [];
    [Reactive] public IReadOnlyList<string> Images { get; private set; } = [];
    [Reactive] public bool CanUndo { get; private set; }
    [Reactive] public bool CanRedo { get; private set; }
    [Reactive] public string Problems { get; private set; } = string.Empty;

    public ReactiveCommand<BlockVm, Unit> SelectBlockCommand { get; }
    public ReactiveCommand<Unit, Unit> UndoCommand { get; }
    public ReactiveCommand<Unit, Unit> RedoCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<BlockVm, Unit> MoveUpCommand { get; }
    public ReactiveCommand<BlockVm, Unit> MoveDownCommand { get; }
    public ReactiveCommand<BlockVm, Unit> DeleteBlockCommand { get; }
    public ReactiveCommand<DocumentTag, Unit> InsertTagCommand { get; }
    public ReactiveCommand<string, Unit> InsertImageCommand { get; }
    public ReactiveCommand<DocumentTagGroupVm, Unit> InsertTableForCommand { get; }

    /// <summary>The tag groups beside the blocks, each one folding open.</summary>
    [Reactive] public IReadOnlyList<DocumentTagGroupVm> TagGroups { get; private set; } = [];

    /// <summary>A tag goes into the selected heading or paragraph.</summary>
    public bool CanInsertTag => SelectedBlock is HeadingBlockVm or ParagraphBlockVm;

    protected override async Task OnLoadAsync()
    {
        Loaded(false);
        // Any language other than "fr" loads the English template.
        var editor = await _templates.GetAsync(Key, LanguageLocalizer.Instance.Language == "fr" ? Language.French : Language.English);
        TagNames = editor.TagNames;
        Tags = editor.Tags;
        TagGroups = editor.Tags.Select(group => new DocumentTagGroupVm(group)).ToList();
        Images = editor.Images;
        // A template with no blocks loads as an empty list.
        SetBlocks(editor.Blocks ?? []);
        // The history's starting point is taken after SetBlocks, so it matches the blocks on
        // screen.
        _history = new BlockHistory(State());
        RaiseHistory();
        Loaded(true);
    }

    /// <summary>Moves a block to another place; an index out of range does nothing.</summary>
    public void MoveBlock(int from, int to)
    {
        // Example: with 3 blocks, MoveBlock(2, 3) and MoveBlock(1, 1) both return without
        // recording.
        if (from < 0 || to < 0 || from >= Blocks.Count || to >= Blocks.Count || from == to) return;
        Blocks.Move(from, to);
        Record("move");
    }

    /// <summary>Records the current blocks as an undo step; edits with the same gesture form one step.</summary>
    public void Record(string gesture)
    {
        if (_restoring) return;
        _history.Record(State(), gesture);
        RaiseHistory();
    }

    public async Task<IReadOnlyList<TemplateProblem>> SaveAsync()
    {
        // Each block view model is converted back to a DocumentBlock; saving records no undo step
        // and leaves the editor open.
        var problems = await _templates.SaveBlocksAsync(Key, Blocks.Select(block => block.ToBlock()).ToList());
        // An empty problem list sets Problems to an empty string, clearing the text of an earlier
        // save.
        Problems = string.Join(Environment.NewLine, problems.Select(problem => problem.Detail));
        return problems;
    }

    private void Select(BlockVm block)
    {
        // Only the block that is the same instance gets IsSelected. A block not in the list leaves
        // every row unselected while still becoming SelectedBlock.
        foreach (var each in Blocks)
            each.IsSelected = ReferenceEquals(each, block);
        SelectedBlock = block;
        // CanInsertTag is computed from SelectedBlock, so its change is raised by hand.
        this.RaisePropertyChanged(nameof(CanInsertTag));
    }

    /// <summary>Adds the tag's expression at the end of the selected heading or paragraph.</summary>
    private void InsertTag(DocumentTag tag)
    {
        switch (SelectedBlock)
        {
            case HeadingBlockVm heading:
                heading.Text += tag.Expression;
                break;
            case ParagraphBlockVm paragraph:
                paragraph.Text += tag.Expression;
                break;
            default:
                // With no selection, or another kind of block, nothing changes and no step is
                // recorded.
                return;
        }
        Record("tag");
    }

    /// <summary>A new block goes after the selected one, or at the end.</summary>
    private void AddBlock(BlockVm block)
    {
        // Example: with the selection at index 2 the new block goes to 3. A selection no longer in
        // Blocks gives IndexOf -1, so the block goes to index 0.
        var at = SelectedBlock is null ? Blocks.Count : Blocks.IndexOf(SelectedBlock) + 1;
        Blocks.Insert(at, block);
        Select(block);
        Record("add");
    }

    private string State() => DocumentBlockCompiler.Serialize(Blocks.Select(block => block.ToBlock()).ToList());

    private void Restore(string? state)
    {
        if (state is null) return;
        _restoring = true;
        // A snapshot that deserializes to null restores an empty block list; SetBlocks also clears
        // the selection.
        SetBlocks(DocumentBlockCompiler.Deserialize(state) ?? []);
        _restoring = false;
        RaiseHistory();
    }

    private void SetBlocks(IEnumerable<DocumentBlock> blocks)
    {
        // A new collection replaces the old one, so views bound to Blocks pick it up through the
        // property change.
        Blocks = new ObservableCollection<BlockVm>(blocks.Select(BlockVm.From));
        SelectedBlock = null;
    }

    private void RaiseHistory()
    {
        CanUndo = _history.CanUndo;
        CanRedo = _history.CanRedo;
    }
}

/// <summary>One tag group of the editor's side panel.</summary>
public sealed class DocumentTagGroupVm : ReactiveObject
{
    public DocumentTagGroupVm(DocumentTagGroup group)
    {
        Group = group;
        // Groups start collapsed, since IsExpanded defaults to false, and each toggle flips the
        // state.
        ToggleCommand = ReactiveCommand.Create(() => { IsExpanded = !IsExpanded; });
    }

    public DocumentTagGroup Group { get; }
    public string Name => Group.Name;
    public IReadOnlyList<DocumentTag> Tags => Group.Tags;

    /// <summary>A group that repeats over rows can be dropped in as a whole table.</summary>
    public bool ShowsTableOffer => Group.RepeatOver is not null;

    [Reactive] public bool IsExpanded { get; set; }
    public ReactiveCommand<Unit, Unit> ToggleCommand { get; }
}
