/*
 * Sits in an HttpClient handler chain and forwards each request to the inner handler, returning
 * its response unchanged. When the static CIstanzaScraping.modalitaDebug flag is set, it also
 * reads the request and response contents as strings around the call.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SolteDex.Classi.Varie
{
    public class CLoggingHandler : DelegatingHandler
    {
        public CLoggingHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        { }

        protected override async Task<HttpResponseMessage>
            SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (CIstanzaScraping.modalitaDebug)
            {
                foreach (var h in request.Headers)
                {
                }
                if (request.Content != null)
                {
                    await request.Content.ReadAsStringAsync();
                }
            }

            // Forwarding happens whatever the debug flag, so the flag never alters the request
            // itself.
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

            if (CIstanzaScraping.modalitaDebug)
            {
                if (response.Content != null)
                {
                    await response.Content.ReadAsStringAsync();
                }
            }

            return response;
        }
    }
}
