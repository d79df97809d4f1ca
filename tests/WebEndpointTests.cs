/*
 * Tests the HTTP, HTML and SOAP endpoints against a TestServer, plus the ordering of
 * StatusComparer. Each test reads the endpoint's Status and StatusDescription after GetStatus.
 * Some tests change the server's status or a captured variable between calls to show that each
 * call fetches afresh.
 */
namespace Endpoint.Tests
{
    using System;
    using System.Linq;
    using Xunit;

    public class WebEndpointTests
    {
        /// <summary>
        /// A SOAP 1.1 envelope. string.Format puts the body content in place of {0}.
        /// </summary>
        private const string Envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>{0}</s:Body></s:Envelope>";

        [Fact]
        public void HttpEndpointIsUpOn200AndUnreachableOn404()
        {
            using (var server = new TestServer(request => "hello"))
            {
                var endpoint = new HttpEndpoint { Name = "web", Uri = server.Uri };
                Assert.Equal(Status.Up, endpoint.GetStatus());
                Assert.Equal("OK", endpoint.StatusDescription);

                // A 404 answer yields Unreachable, not Error, so an HTTP error status counts as a
                // failure to reach the endpoint.
                server.Status = 404;
                Assert.Equal(Status.Unreachable, endpoint.GetStatus());
            }
        }

        [Fact]
        public void HtmlEndpointComparesXpathResultAndReportsTheLastAttempt()
        {
            // The respond lambda captures this local variable. Reassigning it later changes the
            // page the next GetStatus receives.
            string state = "DOWN";
            using (var server = new TestServer(request => $"<html><body><p id=\"state\">{state}</p></body></html>"))
            {
                var endpoint = new HtmlEndpoint { Uri = server.Uri, XpathQuery = "//p[@id='state']", ExpectedXpathResult = "OK" };
                Assert.Equal(Status.Error, endpoint.GetStatus());
                // The description quotes both the XPath result and the expected value, and it is
                // rewritten by each attempt.
                Assert.Equal("Result was: 'DOWN', was expecting 'OK'", endpoint.StatusDescription);

                state = "OK";
                Assert.Equal(Status.Up, endpoint.GetStatus());
                Assert.Equal("OK", endpoint.StatusDescription);
            }
        }

        [Fact]
        public void HtmlEndpointPostsRequestContentAsAFormAndChecksTheAnswer()
        {
            using (var server = new TestServer(request => $"<html><body><p>{request.Method} {request.Body}</p></body></html>"))
            {
                // With RequestContent set, the request is sent as a POST form. The page echoes the
                // method and body, so the expected text "POST user=me&x=1" confirms both.
                var endpoint = new HtmlEndpoint { Uri = server.Uri, RequestContent = "user=me&x=1", XpathQuery = "//p", ExpectedXpathResult = "POST user=me&x=1" };
                Assert.Equal(Status.Up, endpoint.GetStatus());
                Request post = server.Requests.Last();
                Assert.Equal("application/x-www-form-urlencoded", post.ContentType);
                Assert.Equal("user=me&x=1", post.Body);
            }
        }

        [Fact]
        public void SoapEndpointPostsTheRequestWithItsActionAndChecksTheReplyByXpath()
        {
            string reply = string.Format(Envelope, "<r:Answer xmlns:r=\"urn:test\">42</r:Answer>");
            using (var server = new TestServer(request => reply))
            {
                string soapRequest = string.Format(Envelope, "<Question/>");
                var endpoint = new SoapEndpoint
                {
                    Uri = server.Uri, SoapAction = "urn:test/Ask", SoapRequest = soapRequest,
                    XpathNamespaces = "a,urn:test", XpathQuery = "//a:Answer", ExpectedXpathResult = "42"
                };
                Assert.Equal(Status.Up, endpoint.GetStatus());
                Request post = server.Requests.Last();
                Assert.Equal(("POST", "urn:test/Ask", soapRequest), (post.Method, post.SoapAction, post.Body));

                endpoint.XpathQuery = "//a:Missing";
                Assert.Equal(Status.Error, endpoint.GetStatus());
                Assert.Equal("Couldn't find expected value in response", endpoint.StatusDescription);

                // A reply that isn't XML gives Unreachable, while a well-formed reply without the
                // node gives Error.
                reply = "not xml";
                Assert.Equal(Status.Unreachable, endpoint.GetStatus());
            }
        }

        [Fact]
        public void XpathNamespacesMustBeOneCommaSeparatedPair()
        {
            // Three comma-separated parts are rejected when the property is set, before any
            // request is made.
            Assert.Throws<ArgumentException>(() => new SoapEndpoint { XpathNamespaces = "a,urn:x,b" });
        }

        [Fact]
        public void StatusComparerOrdersWorstFirst()
        {
            var statuses = new[] { Status.Unknown, Status.Up, Status.Error, Status.Timeout, Status.Unreachable };
            Array.Sort(statuses, new StatusComparer());
            // Worst first: Error, then Unreachable, then Timeout, then Up, with Unknown last.
            Assert.Equal(new[] { Status.Error, Status.Unreachable, Status.Timeout, Status.Up, Status.Unknown }, statuses);
        }
    }
}
