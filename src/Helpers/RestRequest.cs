using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Ax5Helpers
{
    public class RestRequest
    {
        public async Task<RestResponse> MakeRequest(string url)
        {
            LogHelp.Debug("(async) RestRequest.MakeRequest()");
            // A non-success status throws WebException here, so failures reach callers as
            // exceptions rather than as a body.
            using (var response = await WebRequest.CreateHttp(url).GetResponseAsync())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return new RestResponse(await reader.ReadToEndAsync());
        }
    }

    /// <summary>
    /// Holds the whole response text, read to the end.
    /// </summary>
    public class RestResponse
    {
        private readonly string _body;

        public RestResponse(string body) => _body = body;

        public string Body() => _body;
    }
}
