namespace Obrevik
{
    /// <summary>
    /// Bit masks, combined with bitwise OR into one flags value.
    /// </summary>
    internal enum RecycleFlags : int
    {
        SHERB_NOCONFIRMATION = 0x00000001,  // No confirmation dialog
        SHERB_NOPROGRESSUI = 0x00000002,    // No progress tracking window
        SHERB_NOSOUND = 0x00000004,         // No sound when operation is complete
    }
}
