/*
 * Declares async HTTP-style calls: GET as text or bytes, POST with a body and header pairs, and a
 * raw byte request sent to a Uri.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services
{
    public interface IHttpService
    {
        Task<string> GetAsync(string requestUri);
        Task<byte[]> GetBytesAsync(string requestUri);
        Task<string> PostAsync(string requestUri, string body, IEnumerable<KeyValuePair<string, string>> headers);
        Task<byte[]> RawRequest(Uri uri, byte[] request);
    }
}
