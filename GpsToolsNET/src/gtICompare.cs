namespace GpsToolsNET
{
    /// <summary>
    /// Returns an int for ordering two gtObject instances.
    /// </summary>
    internal interface gtICompare
    {
        // Methods
        int Compare(gtObject obj1, gtObject obj2);
    }
}
