using System.IO;
using System.Threading.Tasks;

namespace CytaVex.Files;

/// <summary>
/// Stored file bytes to a stream (to show an image) and a picked file's stream to bytes.
/// </summary>
public static class StreamBytesConvert
{
    public static Stream ToStream(this byte[] bytes) => new MemoryStream(bytes ?? []);

    public static async Task<byte[]> ToByteArrayAsync(this Stream stream)
    {
        using var memory = new MemoryStream();
        await stream.CopyToAsync(memory);
        return memory.ToArray();
    }
}
