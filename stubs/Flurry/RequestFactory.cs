// Stand-in for Flurry's FLU.RequestFactory (builds request URLs for one host). Written for this project from how the game
// calls it, not Flurry's code.
using System;
using System.Collections.Generic;
using System.Text;

namespace FLU
{
    public class RequestFactory
    {
        readonly string host;
        public bool useSSL;

        public RequestFactory(string host)
        {
            this.host = host;
        }

        /// <summary>"http(s)://host/path?key=value&..." with keys and values URL-escaped.</summary>
        public string BuildRequest(string path, Dictionary<string, string> queryArguments)
        {
            var url = new StringBuilder(useSSL ? "https://" : "http://");
            url.Append(host).Append('/').Append((path ?? "").TrimStart('/'));
            if (queryArguments != null && queryArguments.Count > 0)
            {
                char separator = '?';
                foreach (KeyValuePair<string, string> arg in queryArguments)
                {
                    url.Append(separator).Append(Uri.EscapeDataString(arg.Key)).Append('=').Append(Uri.EscapeDataString(arg.Value ?? ""));
                    separator = '&';
                }
            }
            return url.ToString();
        }
    }
}
