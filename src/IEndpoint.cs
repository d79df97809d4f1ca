namespace Endpoint
{
    public interface IEndpoint
    {
        /// <summary>
        /// A name to identify the this endpoint, for use in logs.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Returns the status of this endpoint.
        /// </summary>
        /// <returns>Status value for endpoint</returns>
        Status GetStatus();

        /// <summary>
        /// Description of reult of last GetStatus() attempt.
        /// </summary>
        string StatusDescription { get; }
    }

    /// <summary>
    /// Declaration order matters: StatusComparer compares the underlying values, so Error ranks as
    /// the most severe and Unknown as the least.
    /// </summary>
    public enum Status
    {
        Unknown,
        Up,
        Timeout,
        Unreachable,
        Error 
    }
}
