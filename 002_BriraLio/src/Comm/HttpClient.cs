using System.Net;
using System.Text;

namespace BriraLio.Comm
{
    /// <summary>
    /// Plain HTTP GET of a text resource.
    /// </summary>
    public class HttpClient
    {
        /// <summary>
        /// Returns the body decoded with the named encoding, or an empty string when the request fails.
        /// </summary>
        public string Get(string url, string encodingName)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.GetEncoding(encodingName);
                    return client.DownloadString(url);
                }
            }
            catch (WebException)
            {
                return "";
            }
        }
    }
}
