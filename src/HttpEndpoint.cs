namespace Endpoint
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;

    /// <summary>
    /// Base check: the endpoint is Up only when a plain request to Uri answers 200 OK.
    /// </summary>
    [Serializable]
    public class HttpEndpoint : IEndpoint
    {
        /// <summary>
        /// A name to identify the this endpoint, for use in logs.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The Uri to test.
        /// </summary>
        public Uri Uri { get; set; }
        /// <summary>
        /// The getter throws when Uri is unset; the setter throws UriFormatException for relative
        /// or malformed text.
        /// </summary>
        public string UriString { get { return Uri.ToString(); } set { Uri = new Uri(value); } }

        /// <summary>
        /// Description of reult of last GetStatus() attempt.
        /// </summary>
        public virtual string StatusDescription { get; protected set; }
        
        /// <summary>
        /// Base implementation to just do a simple web request and return status codes.
        /// </summary>
        public virtual Status GetStatus()
        {
            try
            {
                WebRequest request = WebRequest.Create(Uri);
                using(HttpWebResponse response = (HttpWebResponse) request.GetResponse())
                {
                    StatusDescription = response.StatusDescription;
                    // Any other success code, such as 204, counts as Unreachable rather than Up.
                    return response.StatusCode == HttpStatusCode.OK ? Status.Up : Status.Unreachable;
                }
            }
            catch (WebException wex)
            {
                StatusDescription = wex.Message;
                    // Only timeouts get their own status; DNS failures, refused connections and
                    // error status codes, which GetResponse raises as WebException, all become
                    // Unreachable.
                    return wex.Status == WebExceptionStatus.Timeout ? Status.Timeout : Status.Unreachable;
            }
            catch (Exception ex)
            {
                // Anything else, such as an unset Uri, is reported as Error.
                StatusDescription = ex.Message;
                return Status.Error;
            }
        }

        /// <summary>
        /// Get the content from a URL, with an optional request. If either the contentType or the requestContent is
        /// null or empty, I assume a GET request. Otherwise a POST request with the given content type and request will 
        /// be made.
        /// </summary>
        /// <param name="url">Url to make request to.</param>
        /// <param name="contentType">ContentType of request. If null, assume GET request.</param>
        /// <param name="requestContent">Request content to send. If null, assume GET request.</param>
        /// <param name="webHeaders">(optional) collection of name-value pairs that will be added as headers to all web requests.</param>
        /// <returns>The body from the web response.</returns>
        protected static string GetUrlContent(Uri url, string contentType, string requestContent, Dictionary<string, string> webHeaders)
        {
            // Both values must be non-empty for a POST; content without a content type is silently
            // sent as a GET.
            if (!string.IsNullOrEmpty(contentType) && !string.IsNullOrEmpty(requestContent))
            {
                // We need to do a POST request with our given content and content type.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.ContentType = contentType;
                if (webHeaders != null && webHeaders.Count > 0)
                {
                    foreach (var kvp in webHeaders)
                    {
                        // Restricted headers such as Content-Type make Add throw and must be set
                        // through their own properties.
                        request.Headers.Add(kvp.Key, kvp.Value);
                    }
                }
                request.Method = @"POST";
                // ASCII encoding turns each non-ASCII character into '?', and the length is taken
                // from the byte count.
                var contentBytes = Encoding.ASCII.GetBytes(requestContent);
                // ContentLength has to be set before the request stream is opened.
                request.ContentLength = contentBytes.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(contentBytes, 0, contentBytes.Length);
                }

                var response = request.GetResponse();
                if (response == null)
                {
                    return null;
                }
                using (var responseStreamReader = new StreamReader(response.GetResponseStream()))
                {
                    return responseStreamReader.ReadToEnd();
                }
            }

            // Do a simple GET request with no content.
            using (Stream stream = new WebClient().OpenRead(url))
            using (StreamReader streamReader = new StreamReader(stream))
            {
                return streamReader.ReadToEnd();
            }
        }

    }
}
