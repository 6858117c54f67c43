// Stand-in for the modernhttpclient package (namespace ModernHttpClient), which no package registry
// here serves. Its handler uses the phone's native network stack; here it is the plain .NET handler.
using System.Net.Http;

namespace ModernHttpClient
{
    /// <summary>
    /// The message handler that callers pass to <see cref="HttpClient"/>: a plain <see cref="HttpClientHandler"/>.
    /// </summary>
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
