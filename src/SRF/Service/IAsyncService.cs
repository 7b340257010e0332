namespace SRF.Service
{
    /// <summary>
    /// Service that can be 'asynchronously' loaded, e.g. in cases where background data must be loaded.
    /// </summary>
    public interface IAsyncService
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="SRF.Service.IAsyncService"/> is loaded.
        /// </summary>
        bool IsLoaded { get; }
    }
}
