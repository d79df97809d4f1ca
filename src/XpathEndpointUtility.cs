/*
 * Holds an XPath query, an optional single prefix-to-namespace binding and an expected text, and
 * uses them to judge an XmlDocument. GetStatus selects the matching nodes, takes only the first
 * one's trimmed inner text and compares it exactly with the expected text. The result is Up only
 * on an exact match. StatusDescription records either the matched text or the reason for the
 * Error.
 */
namespace Endpoint
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// Utility class that is reused for both SoapEndpoint and HtmlEndpoint.
    /// </summary>
    class XpathEndpointUtility
    {
        private string _xpathNamespaces = string.Empty;
        private Dictionary<string, string> _namespaceToUri;

        public string XpathQuery { get; set; }
        public string XpathNamespaces
        {
            get { return _xpathNamespaces; }
            set
            {
                _xpathNamespaces = value;
                // An empty value returns here without clearing _namespaceToUri, so any binding set
                // earlier stays in use.
                if (string.IsNullOrEmpty(_xpathNamespaces))
                {
                    return;
                }
                // The value must be "prefix,uri"; for example, "s,urn:a" binds s to urn:a. The
                // split is on every comma, so a URI that itself contains a comma is rejected.
                string[] namespaceUriPair = _xpathNamespaces.Split(',');
                if (namespaceUriPair.Length != 2)
                {
                    throw new ArgumentException("Need a comma separated pair in XpathNamespaces.");
                }
                // Each assignment replaces the dictionary, so at most one binding exists at a
                // time.
                _namespaceToUri = new Dictionary<string, string> { { namespaceUriPair[0], namespaceUriPair[1] } };
            }
        }
        public string ExpectedXpathResult { get; set; }

        public string StatusDescription { get; private set; }

        public Status GetStatus(XmlDocument xml)
        {
            // Check for certain rules in the response.
            XmlNodeList nodes;

            // Check for any custom XML namespaces we're using.
            if(_namespaceToUri != null)
            {
                // A new manager built on this document's name table is created for every call, so
                // the prefix applies only to the query at hand.
                var xmlNamespaceManager = new XmlNamespaceManager(xml.NameTable);
                foreach (var kvp in _namespaceToUri)
                {
                    xmlNamespaceManager.AddNamespace(kvp.Key, kvp.Value);
                }
                nodes = xml.SelectNodes(XpathQuery, xmlNamespaceManager);
            }
            else
            {
                nodes = xml.SelectNodes(XpathQuery);
            }

            if(nodes == null || nodes.Count == 0)
            {
                StatusDescription = @"Couldn't find expected value in response";
                return Status.Error;
            }

            // InnerText is never null, so a null ExpectedXpathResult can never match and always
            // yields Error; surrounding whitespace in the node text is ignored.
            string innerText = nodes[0].InnerText.Trim();
            if (innerText != ExpectedXpathResult)
            {
                StatusDescription = string.Format("Result was: '{0}', was expecting '{1}'", innerText, ExpectedXpathResult);
                return Status.Error;
            }

            StatusDescription = innerText;
            return Status.Up;
        }
    }
}
