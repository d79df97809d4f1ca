/*
 * Checks a SOAP service: the base HTTP check runs first, then SoapRequest is posted as UTF-8
 * text/xml with a SOAPAction header. The response body is parsed as XML and judged by the shared
 * XPath checker, whose status and description are returned.
 */
namespace Endpoint
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    public class SoapEndpoint : HttpEndpoint
    {
        #region Xpath Properties

        private readonly XpathEndpointUtility _xpathEndpointUtility = new XpathEndpointUtility();

        public string XpathQuery { get { return _xpathEndpointUtility.XpathQuery; } set { _xpathEndpointUtility.XpathQuery = value; } }
        public string XpathNamespaces { get { return _xpathEndpointUtility.XpathNamespaces; } set { _xpathEndpointUtility.XpathNamespaces = value; } }
        public string ExpectedXpathResult { get { return _xpathEndpointUtility.ExpectedXpathResult; } set { _xpathEndpointUtility.ExpectedXpathResult = value; } }
        public string SoapAction { get; set; }
        public string SoapRequest { get; set; }

        #endregion

        public override Status GetStatus()
        {
            Status status = base.GetStatus();

            if (status != Status.Up)
            {
                return status;
            }

            var xmlDoc = new XmlDocument();
            try
            {
                // An empty SoapRequest makes GetUrlContent use a plain GET, which ignores these
                // headers.
                var soapHeaders = new Dictionary<string, string>
                    {
                        {"SOAPAction", SoapAction},
                    };
                xmlDoc.LoadXml(GetUrlContent(Uri, "text/xml; charset=utf-8", SoapRequest, soapHeaders));
            }
            catch (Exception e)
            {
                StatusDescription = e.Message;
                // A response body that is not well-formed XML also lands here, so it is reported
                // as Unreachable rather than Error.
                return Status.Unreachable;
            }

            status = _xpathEndpointUtility.GetStatus(xmlDoc);
            StatusDescription = _xpathEndpointUtility.StatusDescription;
            return status;
        }
    }
}
