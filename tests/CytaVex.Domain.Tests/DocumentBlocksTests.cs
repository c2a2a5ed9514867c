/*
 * Round-trips document blocks between their stored, compiled and read-back forms. A compiled
 * letter reads back into equal blocks with full coverage. Template markup the blocks cannot
 * describe survives as one raw block that compiles back unchanged. Serialised blocks keep their
 * concrete kinds, while unparseable or null text deserialises to null.
 */
using CytaVex.Print.Documents;

namespace CytaVex.Domain.Tests;

public class DocumentBlocksTests
{
    /// <summary>
    /// The letter mixes alignment, muted text, bold and italic markdown, a line break, and
    /// characters that need HTML escaping, so a round trip has to survive each of them.
    /// </summary>
    private static readonly IReadOnlyList<DocumentBlock> Letter =
    [
        new HeadingBlock("Mise en demeure", BlockAlign.Center),
        new ParagraphBlock("{{ issued_on }}", BlockAlign.Right, Muted: true),
        new ParagraphBlock("Madame **{{ client_name }}**,\nveuillez régler 3 < 4 & *vite*."),
        new FieldsBlock([new FieldRow("Lot", "{{ unit_name }}"), new FieldRow("Montant", "{{ amount }}")]),
        new SignatureBlock(["Le gérant"]),
    ];

    [Fact]
    public void Reading_a_compiled_body_gives_the_same_blocks_back()
    {
        var body = DocumentBlockCompiler.Compile(Letter);

        var read = DocumentBlockReader.Read(body);

        // Blocks are compared through their serialised form.
        Assert.Equal(DocumentBlockCompiler.Serialize(Letter), DocumentBlockCompiler.Serialize(read));
        Assert.Equal(1d, DocumentBlockReader.Coverage(read));
    }

    [Fact]
    public void Markup_the_blocks_do_not_describe_stays_raw_and_compiles_back_unchanged()
    {
        const string loop = "{% for line in lines %}\n<p class=\"\">{{ line.label }}</p>\n{% endfor %}";

        var read = DocumentBlockReader.Read(loop);

        Assert.Equal(loop, Assert.IsType<RawBlock>(Assert.Single(read)).Liquid);
        Assert.Equal(loop, DocumentBlockCompiler.Compile(read));
    }

    [Fact]
    public void Stored_blocks_keep_their_kind_and_unreadable_text_gives_no_blocks()
    {
        IReadOnlyList<DocumentBlock> blocks =
        [
            new TableBlock(["Désignation", "Montant"], [["{{ line.label }}", "{{ line.amount }}"]], "lines", "line"),
            new ImageBlock("logo_main", 80, BlockAlign.Right),
            new SpacerBlock(18),
            new PageBreakBlock(),
        ];

        var stored = DocumentBlockCompiler.Serialize(blocks);
        var back = DocumentBlockCompiler.Deserialize(stored);

        Assert.Equal(stored, DocumentBlockCompiler.Serialize(back));
        Assert.IsType<TableBlock>(back[0]);
        Assert.Null(DocumentBlockCompiler.Deserialize("not json"));
        Assert.Null(DocumentBlockCompiler.Deserialize(null));
    }
}
