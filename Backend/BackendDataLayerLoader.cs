namespace Galtarix.GALNEREL.Backend
{
    /// <summary>
    /// Holds the backend the host hands over at start.
    /// </summary>
    public static class BackendDataLayerLoader
    {
        public static IBackendDataLayer CurrentIBackendDataLayer { get; set; }
    }
}
