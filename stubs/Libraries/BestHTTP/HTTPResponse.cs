// Stand-in for BestHTTP's HTTPResponse (what HTTPRequest received; header names in lower case).
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        internal HTTPResponse(int statusCode, byte[] data, Dictionary<string, List<string>> headers)
        {
            StatusCode = statusCode;
            Data = data;
            Headers = headers;
        }

        public int StatusCode { get; }
        public byte[] Data { get; }
        public string DataAsText => Encoding.UTF8.GetString(Data);
        public Dictionary<string, List<string>> Headers { get; }
        /// <summary>
        /// BestHTTP also counts 304 as success; this stub does not.
        /// </summary>
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
    }
}
