namespace ATV32SystemServices.Common.DriveInFaultDialogBox
{
    /// <summary>
    /// The question put to the user when the drive is in fault before an operation. The host shows
    /// it and returns the user's choice as the number of a ResultDialogBox value.
    /// </summary>
    public class DriveInFaultAskToContinueDialogBox
    {
        public enum ResultDialogBox
        {
            Stop,
            ResetToFactorySettings,
            Continue
        }
    }
}
