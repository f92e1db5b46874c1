namespace AppScan.Utilities
{
    /// <summary>
    /// The outcome of a snap, mapped from the HtmlSnap2 error code by ImageCapture.GetCurrentState.
    /// </summary>
    public enum State
    {
        Normal,
        Successfull,
        FailToSnap,
        FailToSaveFile,
        FailToOpenUrl,
        Timeout
    }
}
