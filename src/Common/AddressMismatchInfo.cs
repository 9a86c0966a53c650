/*
 * Holds the connection-side and DTM-side address and device reference that the address mismatch
 * warning dialog displays.
 */
namespace ATV32SystemServices.Common
{
    public class AddressMismatchInfo
    {
        public string ComAddress { get; internal set; }
        
        public string ComDeviceReference { get; internal set; }

        public string DtmAddress { get; internal set; }

        public string DtmDeviceReference { get; internal set; }
    }
}
