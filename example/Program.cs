namespace Endpoint.Example
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;

    /// <summary>
    /// Checks the endpoints listed in an XML file and prints their status, worst first.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Reads the file named by the first argument: each child of the root is an endpoint class, each attribute one of its properties.
        /// </summary>
        public static void Main(string[] args)
        {
            // Each endpoint is built and filled in file order before any is checked, so a bad
            // element stops the run before anything is printed.
            var endpoints = new List<IEndpoint>();
            foreach (XElement element in XDocument.Load(args[0]).Root.Elements())
            {
                // The element name must be a type in the namespace "Endpoint" of IEndpoint's
                // assembly; passing true makes an unknown name throw instead of giving null.
                Type type = typeof(IEndpoint).Assembly.GetType("Endpoint." + element.Name.LocalName, true);
                var endpoint = (IEndpoint)Activator.CreateInstance(type);
                foreach (XAttribute attribute in element.Attributes())
                {
                    PropertyInfo property = type.GetProperty(attribute.Name.LocalName);
                    // The invariant culture keeps numbers such as "1.5" reading the same on every
                    // machine.
                    property.SetValue(endpoint, Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
                }
                endpoints.Add(endpoint);
            }

            // ToList runs each GetStatus exactly once, before sorting and before StatusDescription
            // is read.
            var results = endpoints.Select(endpoint => new { Endpoint = endpoint, Status = endpoint.GetStatus() }).ToList();
            // OrderBy is stable, so endpoints of equal status keep their file order.
            foreach (var result in results.OrderBy(result => result.Status, new StatusComparer()))
            {
                Console.WriteLine("{0} {1}: {2}", result.Status, result.Endpoint.Name, result.Endpoint.StatusDescription);
            }
        }
    }
}
