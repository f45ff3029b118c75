/*
 * Converts byte arrays to gzip data and back, choosing the format by method name. Only "ZipStream"
 * is handled, and any other name throws NotSupportedException.
 */
using System;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Compresses and decompresses byte arrays with the named method.
/// </summary>
public static class CompressionHelper
{
    public static byte[] CompressBin(string method, byte[] bytes)
    {
        switch (method)
        {
            case "ZipStream":
                using (MemoryStream output = new MemoryStream())
                {
                    // leaveOpen is true so output survives the disposal of the gzip stream, which
                    // is when it writes its final block and trailer; reading output before this
                    // inner block ends would give incomplete data.
                    using (GZipStream zip = new GZipStream(output, CompressionMode.Compress, true))
                    {
                        zip.Write(bytes, 0, bytes.Length);
                    }
                    return output.ToArray();
                }

            default:
                throw new NotSupportedException(string.Format("Unsupported compression method: {0}", method));
        }
    }

    public static byte[] DecompressBin(string method, byte[] bytes)
    {
        switch (method)
        {
            case "ZipStream":
                using (MemoryStream input = new MemoryStream(bytes))
                using (GZipStream zip = new GZipStream(input, CompressionMode.Decompress))
                using (MemoryStream output = new MemoryStream())
                {
                    // CopyTo reads until the gzip stream ends, so the decompressed size need not
                    // be known ahead.
                    zip.CopyTo(output);
                    return output.ToArray();
                }

            default:
                throw new NotSupportedException(string.Format("Unsupported compression method: {0}", method));
        }
    }
}
