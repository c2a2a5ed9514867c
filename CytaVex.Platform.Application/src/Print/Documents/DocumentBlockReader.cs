/*
 * Splits template text into chunks and turns each chunk into a typed block where it can, or into a
 * RawBlock holding the exact text where it cannot. Chunks break at blank lines or after a line,
 * but stay open while div/p/table/section/header/footer tags or Liquid if/for/unless/case tags are
 * unbalanced. Each chunk is tried against heading, paragraph, signature and field-table patterns.
 * A match is kept only when DocumentBlockCompiler.Compile turns it back into HTML equal to the
 * chunk after Normalise. Coverage reports the share of blocks that are not raw.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace CytaVex.Print.Documents;
/// <summary>Turns inherited HTML into block nodes while preserving all authored HTML as an exact fallback.</summary>
public static class DocumentBlockReader
{
    static readonly Regex Heading = new("^<div class=\"kind(?<align>| center| right)\">(?<text>.*)</div>$", RegexOptions.Compiled);
    static readonly Regex Paragraph = new("^<p class=\"(?<muted>muted)?(?<align>| center| right)\">(?<text>.*)</p>$", RegexOptions.Compiled);
    static readonly Regex Signatures = new("^<div class=\"signatures\">(?<inner>.*)</div>$", RegexOptions.Compiled);
    static readonly Regex SignatureCell = new("<div>(?<text>.*?)</div>", RegexOptions.Compiled);
    static readonly Regex FieldRowPattern = new("<tr><td class=\"k\">(?<label>.*?)</td><td class=\"v\">(?<value>.*?)</td></tr>", RegexOptions.Compiled);

    public static IReadOnlyList<DocumentBlock> Read(string template)
    {
        List<DocumentBlock> blocks = [];
        foreach (var chunk in Chunks(template ?? string.Empty))
        {
            var recognised = Recognise(chunk);
            // This round trip is the guard: whatever Unescape or the patterns lose or reshape
            // makes the compiled HTML differ, so the chunk falls back to RawBlock unchanged.
            blocks.Add(recognised is not null && Same(DocumentBlockCompiler.Compile([recognised]), chunk)
                ? recognised
                : new RawBlock(chunk));
        }
        return blocks;
    }

    /// <summary>
    /// Example: 4 blocks of which 1 is a RawBlock gives 1 - 1/4 = 0.75; an empty list returns 0
    /// instead of dividing by zero.
    /// </summary>
    public static double Coverage(IReadOnlyList<DocumentBlock> blocks) =>
        blocks.Count == 0 ? 0 : 1 - (double)blocks.Count(block => block is RawBlock) / blocks.Count;

    static IEnumerable<string> Chunks(string template)
    {
        StringBuilder chunk = new();
        // Running nesting depths for HTML tags and Liquid blocks; a chunk may only end while both
        // are zero or below.
        int markup = 0, liquid = 0;
        foreach (var line in template.Replace("\r\n", "\n", StringComparison.Ordinal).Split('\n'))
        {
            // A blank line inside an open tag or Liquid block is skipped, so that chunk's text
            // loses the blank line.
            if (line.Trim().Length == 0)
            {
                if (markup == 0 && liquid == 0 && chunk.Length > 0)
                {
                    yield return chunk.ToString().Trim();
                    chunk.Clear();
                }
                continue;
            }
            if (chunk.Length > 0) chunk.Append('\n');
            chunk.Append(line);
            markup += Opens(line) - Closes(line);
            liquid += LiquidOpens(line) - LiquidCloses(line);
            if (markup > 0 || liquid > 0) continue;
            yield return chunk.ToString().Trim();
            chunk.Clear();
            // A line with more closes than opens drives a depth negative, which also ends the
            // chunk, so both are reset here.
            markup = liquid = 0;
        }
        if (chunk.Length > 0) yield return chunk.ToString().Trim();
    }

    /// <summary>
    /// Only these six tag names count, so elements such as span or tr never hold a chunk open.
    /// </summary>
    static int Opens(string line) => Regex.Matches(line, "<(div|p|table|section|header|footer)\\b").Count;
    static int Closes(string line) => Regex.Matches(line, "</(div|p|table|section|header|footer)>").Count;
    static int LiquidOpens(string line) => Regex.Matches(line, @"\{%-?\s*(if|for|unless|case)\b").Count;
    static int LiquidCloses(string line) => Regex.Matches(line, @"\{%-?\s*end(if|for|unless|case)\b").Count;

    static DocumentBlock? Recognise(string chunk)
    {
        // Dynamic tags remain exact fallback even when surrounded by recognised markup.
        if (chunk.Contains("{%", StringComparison.Ordinal)) return null;
        // Newlines become spaces because '.' in the anchored patterns does not match a newline.
        var single = chunk.Replace("\n", " ", StringComparison.Ordinal);
        if (Heading.Match(single) is { Success: true } heading) return new HeadingBlock(Unescape(heading.Groups["text"].Value), Align(heading.Groups["align"].Value));
        if (Paragraph.Match(single) is { Success: true } paragraph) return new ParagraphBlock(Unescape(paragraph.Groups["text"].Value), Align(paragraph.Groups["align"].Value), paragraph.Groups["muted"].Success);
        if (Signatures.Match(single) is { Success: true } signature)
        {
            // Cells holding only "&nbsp;" are placeholders. Only 1 or 2 real cells become a
            // signature block.
            var cells = SignatureCell.Matches(signature.Groups["inner"].Value).Select(cell => Unescape(cell.Groups["text"].Value)).Where(text => text != "&nbsp;").ToList();
            // Example: three real cells, or none, match no block here, and the chunk can still be
            // tried as a table.
            if (cells.Count is 1 or 2) return new SignatureBlock(cells);
        }
        if (single.StartsWith("<table>", StringComparison.Ordinal))
        {
            var table = Fields(single);
            if (table is not null) return table;
        }
        return null;
    }

    static FieldsBlock? Fields(string single)
    {
        var rows = FieldRowPattern.Matches(single);
        if (rows.Count == 0) return null;
        // The table is accepted only if nothing but k/v rows and the table tags remains, so a
        // header row or caption leaves residue and returns null.
        var residue = FieldRowPattern.Replace(single, string.Empty)
            .Replace("<table>", string.Empty, StringComparison.Ordinal)
            .Replace("</table>", string.Empty, StringComparison.Ordinal)
            .Trim();
        return residue.Length > 0 ? null : new FieldsBlock(rows.Select(row => new FieldRow(Unescape(row.Groups["label"].Value), Unescape(row.Groups["value"].Value))).ToList());
    }

    /// <summary>
    /// An empty suffix, which is the left case in the patterns, maps to Left.
    /// </summary>
    static BlockAlign Align(string suffix) => suffix.Trim() switch { "center" => BlockAlign.Center, "right" => BlockAlign.Right, _ => BlockAlign.Left };
    /// <summary>
    /// Strong and em become asterisk markers and br a newline; &amp;amp; is replaced last, so
    /// "&amp;amp;lt;" yields "&amp;lt;" rather than "&lt;".
    /// </summary>
    static string Unescape(string html) => html
        .Replace("<strong>", "**", StringComparison.Ordinal).Replace("</strong>", "**", StringComparison.Ordinal)
        .Replace("<em>", "*", StringComparison.Ordinal).Replace("</em>", "*", StringComparison.Ordinal)
        .Replace("<br>", "\n", StringComparison.Ordinal)
        .Replace("&lt;", "<", StringComparison.Ordinal).Replace("&gt;", ">", StringComparison.Ordinal)
        .Replace("&amp;", "&", StringComparison.Ordinal);

    static bool Same(string left, string right) => Normalise(left) == Normalise(right);
    /// <summary>
    /// Whitespace between tags is removed first, then other runs collapse to one space;
    /// "&lt;p&gt;\n  a&lt;/p&gt;" becomes "&lt;p&gt; a&lt;/p&gt;".
    /// </summary>
    public static string Normalise(string html) => Regex.Replace(Regex.Replace(html, ">\\s+<", "><"), "\\s+", " ").Trim();
}
