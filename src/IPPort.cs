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
        public const int TCP_CLIENT = 5960; // client app on smart devices; this PC listens on it for their messages
    }
}
