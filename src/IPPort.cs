namespace mdaTool
{
    /// <summary>
    /// Device ports. Communication uses UDP for UDP_WPS and TCP for the others.
    /// </summary>
    public static class IPPort
    {
        public const int TCP_ASCII = 4660;  // public displays
        public const int TCP_CR = 8000;     // house-brand projectors
        public const int UDP_WPS = 5888;    // wireless-presentation receivers
    }

    /// <summary>
    /// ProjectorObject.Status values of the firmware updaters.
    /// </summary>
    public static class ProjectorStatus
    {
        public const int UpdatePending = 0;
    }
}
