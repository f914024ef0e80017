namespace GpsToolsNET
{
    /// <summary>
    /// Returns an int for ordering two gtObject instances.
    /// </summary>
    internal interface gtICompare
    {
        int Compare(gtObject obj1, gtObject obj2);
    }
}
