/*
 * Checks a web page in two stages: the base class's plain HTTP check runs first, and only if it
 * reports Up is the page fetched a second time. The fetched HTML is parsed leniently, rewritten as
 * XML and loaded into an XmlDocument, which the shared XPath checker then judges. The three XPath
 * properties pass straight through to that checker, so they only need to be set before GetStatus
 * is called. The checker's status and description become this endpoint's result.
 */
namespace Endpoint
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using HtmlAgilityPack;

    public class HtmlEndpoint : HttpEndpoint
    {
        public string XpathQuery { get { return _xpathEndpointUtility.XpathQuery; } set { _xpathEndpointUtility.XpathQuery = value; } }
        public string XpathNamespaces { get { return _xpathEndpointUtility.XpathNamespaces; } set { _xpathEndpointUtility.XpathNamespaces = value; } }
        public string ExpectedXpathResult { get { return _xpathEndpointUtility.ExpectedXpathResult; } set { _xpathEndpointUtility.ExpectedXpathResult = value; } }
        public string RequestContent { get; set; }

        private readonly XpathEndpointUtility _xpathEndpointUtility = new XpathEndpointUtility();

        /// <summary>
        /// Turns a string of HTML into an XmlDocument object.
        /// </summary>
        /// <param name="html">String with HTML.</param>
        private static XmlDocument getHtmlXml(string html)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            // Take the result and turn it into an XmlDocument object.
            XmlDocument xml = new XmlDocument();

            // Save the document to a memory stream
            using (Stream stream = new MemoryStream())
            {
                // The parsed HTML tree is written out as UTF-8 XML into the memory stream so the
                // XmlDocument below can read it back as well-formed XML.
                XmlWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
                doc.Save(writer);

                // Move to the start of the memory stream
                stream.Seek(0, SeekOrigin.Begin);

                // Load the XmlDocument's XML node tree from the StreamReader
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    xml.Load(streamReader);
                }
                writer.Close();
            }

            return xml;
        }

        private static XmlDocument getHtmlXml(Uri url, string requestContent)
        {
            // The content type is always given, so a non-empty RequestContent makes this a
            // form-encoded POST, while a null or empty one falls back to a plain GET.
            return getHtmlXml(GetUrlContent(url, "application/x-www-form-urlencoded", requestContent, null));
        }

        public override Status GetStatus()
        {
            // A failed reachability check is returned unchanged along with the base description,
            // so the page is never fetched or parsed in that case.
            Status status = base.GetStatus();

            if (status != Status.Up)
            {
                return status;
            }

            XmlDocument xml;
            try
            {
                xml = getHtmlXml(Uri, RequestContent);
            }
            catch (Exception e)
            {
                // Network errors and HTML-to-XML conversion errors both end up here and are
                // reported alike as Unreachable.
                StatusDescription = e.Message;
                return Status.Unreachable;
            }

            status = _xpathEndpointUtility.GetStatus(xml);
            StatusDescription = _xpathEndpointUtility.StatusDescription;
            return status;
        }

    }
}
