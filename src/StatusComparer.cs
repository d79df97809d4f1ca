/*
 * Sorts Status values in reverse enum order: Error first, Unknown last.
 */
namespace Endpoint
{
    using System.Collections.Generic;

    public class StatusComparer : IComparer<Status>
    {
        public int Compare(Status x, Status y)
        {
            return y.CompareTo(x);
        }
    }
}
