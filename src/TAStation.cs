namespace MiraTra
{
    /// <summary>
    /// Sync modes: 0 on each tick sends what changed since the last tick; ModeDiff, when the page
    /// asks for the whole state, sends all that changed since the atom was taken over.
    /// </summary>
    public static class TAStation
    {
        public const int ModeDiff = 1;
    }
}
