using System.Text;
using OpenMcdf;

namespace CytaVex.Rag;

/// <summary>Readers of the formats the stored text does not cover.</summary>
public static class DocumentParsersExtra
{
    static DocumentParsersExtra() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    /// <summary>
    /// The main text of a Word 97-2003 binary document: the "WordDocument" stream's FIB points at the
    /// piece table (Clx) in the table stream, whose pieces hold the text as 8-bit (cp1252) or UTF-16
    /// characters. Null for a file that is no such document, is encrypted or holds no text.
    /// </summary>
    public static string? ParseLegacyWord(byte[] content)
    {
        if (content is null || content.Length == 0)
            return null;
        try
        {
            using var root = RootStorage.Open(new MemoryStream(content, writable: false));
            var word = Read(root, "WordDocument");
            if (word.Length < 0x200 || BitConverter.ToUInt16(word, 0) != 0xA5EC)
                return null;
            var flags = BitConverter.ToUInt16(word, 0x0A);
            if ((flags & 0x0100) != 0) // fEncrypted
                return null;
            var table = Read(root, (flags & 0x0200) != 0 ? "1Table" : "0Table");

            // FibBase (32 bytes), then csw + FibRgW, cslw + FibRgLw, cbRgFcLcb + FibRgFcLcbBlob.
            var csw = BitConverter.ToUInt16(word, 32);
            var rgLw = 32 + 2 + csw * 2 + 2;
            var cslw = BitConverter.ToUInt16(word, rgLw - 2);
            var mainLength = BitConverter.ToInt32(word, rgLw + 3 * 4); // ccpText
            var rgFcLcb = rgLw + cslw * 4 + 2;
            var fcClx = BitConverter.ToInt32(word, rgFcLcb + 33 * 8);
            var lcbClx = BitConverter.ToInt32(word, rgFcLcb + 33 * 8 + 4);
            if (lcbClx <= 0 || fcClx + lcbClx > table.Length)
                return null;

            var text = new StringBuilder();
            var at = fcClx;
            while (at < fcClx + lcbClx)
            {
                if (table[at] == 0x01) // Prc: formatting, skipped
                {
                    at += 3 + BitConverter.ToInt16(table, at + 1);
                    continue;
                }
                if (table[at] != 0x02)
                    return null;
                var lcb = BitConverter.ToInt32(table, at + 1);
                var plc = at + 5;
                var pieces = (lcb - 4) / 12;
                for (var piece = 0; piece < pieces && text.Length < mainLength; piece++)
                {
                    var cpStart = BitConverter.ToInt32(table, plc + piece * 4);
                    var cpEnd = BitConverter.ToInt32(table, plc + (piece + 1) * 4);
                    var fc = BitConverter.ToUInt32(table, plc + (pieces + 1) * 4 + piece * 8 + 2);
                    var count = Math.Min(cpEnd - cpStart, mainLength - text.Length);
                    var compressed = (fc & 0x40000000) != 0;
                    var offset = (int)(fc & 0x3FFFFFFF);
                    if (compressed)
                        text.Append(Encoding.GetEncoding(1252).GetString(word, offset / 2, count));
                    else
                        text.Append(Encoding.Unicode.GetString(word, offset, count * 2));
                }
                break;
            }
            return Clean(text.ToString());
        }
        catch (Exception)
        {
            // A damaged or foreign file gives no text, as an empty one does.
            return null;
        }
    }

    private static byte[] Read(RootStorage root, string name)
    {
        using var stream = root.OpenStream(name);
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }

    /// <summary>
    /// Paragraph marks become line breaks and cell marks tabs; a field keeps its result and drops
    /// its code (between the 0x13 begin and the 0x14 separator); other control characters go.
    /// </summary>
    private static string? Clean(string raw)
    {
        var kept = new StringBuilder(raw.Length);
        var inFieldCode = 0;
        foreach (var c in raw)
        {
            switch (c)
            {
                case '\u0013': inFieldCode++; continue;
                case '\u0014': if (inFieldCode > 0) inFieldCode--; continue;
                case '\u0015': if (inFieldCode > 0) inFieldCode--; continue;
            }
            if (inFieldCode > 0)
                continue;
            if (c is '\r' or '\u000B' or '\u000C')
                kept.Append('\n');
            else if (c == '\u0007')
                kept.Append('\t');
            else if (c == '\t' || !char.IsControl(c))
                kept.Append(c);
        }
        var text = kept.ToString().Trim();
        return text.Length == 0 ? null : text;
    }
}
