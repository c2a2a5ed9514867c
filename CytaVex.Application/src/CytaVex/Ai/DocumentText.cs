using CytaVex.Files;

namespace CytaVex.Ai;

/// <summary>
/// Reads a document submission down to its text, and splits it into overlapping fragments a semantic search can hold
/// alongside a vector each.
/// </summary>
public static class DocumentText
{
    private const int FragmentLength = 1200;
    private const int MaxFragments = 10;
    private const int Overlap = 150;
    private const int MinimumText = 40;

    /// <summary>Fragments of what the document actually says; empty for a format it cannot be read from, or one with nothing in it.</summary>
    public static IReadOnlyList<string> Fragments(string? contentType, byte[] content)
    {
        if (content == null || content.Length == 0)
            return [];
        // Unrecognised content types yield null, which becomes an empty list.
        string? text = DocumentMedia.IsPdf(contentType) ? PdfText.FullText(content)
            : DocumentMedia.IsHtml(contentType) ? HtmlText(content)
            : DocumentMedia.IsPlainText(contentType) ? Normalise(Decode(content))
            : null;
        return text != null ? Split(text) : [];
    }

    /// <summary>Drops the markup and the contents of <c>style</c>, <c>script</c> and <c>head</c> elements.</summary>
    private static string? HtmlText(byte[] content)
    {
        string raw = Decode(content);
        System.Text.StringBuilder kept = new(raw.Length);
        // A nesting depth, not a flag, so a script inside head stays hidden until both have
        // closed.
        int hidden = 0;
        for (int index = 0; index < raw.Length; index++)
        {
            if (raw[index] != '<')
            {
                if (hidden == 0) kept.Append(raw[index]);
                continue;
            }
            int end = raw.IndexOf('>', index);
            // An unclosed tag ends the text there; whatever follows it is dropped.
            if (end < 0) break;
            string tag = new string(raw[(index + 1)..end].TrimStart('/').TrimStart().TakeWhile(char.IsLetter).ToArray()).ToLowerInvariant();
            if (tag is "style" or "script" or "head")
                hidden += raw[index + 1] == '/' ? -1 : 1;
            // Script and style hold raw text, so the next tag read is their own closing tag.
            if (tag is "style" or "script" && raw[index + 1] != '/')
            {
                int close = raw.IndexOf("</" + tag, end, StringComparison.OrdinalIgnoreCase);
                if (close < 0) break;
                index = close - 1;
                continue;
            }
            // a space in place of the tag, so the words on either side do not run together
            if (hidden == 0) kept.Append(' ');
            index = end;
        }
        // Entities are decoded after the markup is stripped, so an encoded less-than sign cannot
        // be read as a tag.
        return Normalise(Entities(kept.ToString()));
    }

    private static string? Entities(string text) =>
        text.Replace("&nbsp;", " ", StringComparison.Ordinal).Replace("&amp;", "&", StringComparison.Ordinal)
            .Replace("&lt;", "<", StringComparison.Ordinal).Replace("&gt;", ">", StringComparison.Ordinal)
            .Replace("&quot;", "\"", StringComparison.Ordinal).Replace("&#39;", "'", StringComparison.Ordinal)
            .Replace("&eacute;", "é", StringComparison.Ordinal).Replace("&egrave;", "è", StringComparison.Ordinal)
            .Replace("&agrave;", "à", StringComparison.Ordinal);

    /// <summary>Decodes the content as UTF-8, skipping a leading byte order mark.</summary>
    private static string Decode(byte[] content)
    {
        int offset = content.Length >= 3 && content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF ? 3 : 0;
        return System.Text.Encoding.UTF8.GetString(content, offset, content.Length - offset);
    }

    public static string? Normalise(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        string cleaned = string.Join(' ', text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        // Text shorter than 40 characters after collapsing whitespace counts as empty.
        return cleaned.Length >= MinimumText ? cleaned : null;
    }

    public static IReadOnlyList<string> Split(string cleaned)
    {
        List<string> fragments = [];
        int start = 0;
        // At most ten fragments; text past them is never indexed.
        while (start < cleaned.Length && fragments.Count < MaxFragments)
        {
            int length = Math.Min(FragmentLength, cleaned.Length - start);
            if (start + length < cleaned.Length)
            {
                // Break after the last sentence mark in the second half of the fragment rather than mid-sentence.
                int boundary = cleaned.Substring(start, length).LastIndexOfAny(['.', '!', '?', ';']);
                // A mark in the first 600 characters is ignored, so a fragment is never cut
                // shorter than half its full length.
                if (boundary >= FragmentLength / 2)
                    length = boundary + 1;
            }
            fragments.Add(cleaned.Substring(start, length).Trim());
            if (start + length >= cleaned.Length)
                break;
            // The next fragment repeats the last 150 characters of this one. The floor of one
            // guarantees progress even if a fragment were no longer than the overlap.
            start += Math.Max(1, length - Overlap);
        }
        return fragments;
    }
}
