// Stand-in for BestHTTP's BestHTTP.Decompression.Zlib.GZipStream (handed on to System.IO.Compression).
using System.IO;

namespace BestHTTP.Decompression.Zlib
{
    public enum CompressionMode { Compress, Decompress }

    /// <summary>
    /// Uses .NET's GZipStream, not BestHTTP's own zlib port.
    /// </summary>
    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode)
            : base(stream, mode == CompressionMode.Compress ? System.IO.Compression.CompressionMode.Compress : System.IO.Compression.CompressionMode.Decompress) { }
    }
}
