namespace CytaVex.Apps.MVVM.Helpers;

/// <summary>
/// Between the bytes that the file store keeps and the streams that images and uploads use.
/// </summary>
public static class StreamBytesConvert
{
    public static Stream ToStream(this byte[] bytes) => new MemoryStream(bytes ?? [], writable: false);

    /// <summary>
    /// Reads <paramref name="stream"/> from its current position to its end.
    /// </summary>
    public static async Task<byte[]> ToByteArrayAsync(this Stream stream)
    {
        using var buffer = new MemoryStream();
        await stream.CopyToAsync(buffer);
        return buffer.ToArray();
    }
}
