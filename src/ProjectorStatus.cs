namespace mdaTool
{
    /// <summary>
    /// ProjectorObject.Status values of the firmware updaters.
    /// </summary>
    public static class ProjectorStatus
    {
        public const int UpdatePending = 0;
    }
}
