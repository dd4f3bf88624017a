/*
 * Reads hardware identifiers through WMI, which System.Management supports only on Windows. Each
 * getter queries one class and returns that property of the first instance found, null if the
 * property is null, or an empty string when the query returns no instances; GetUniqueHardwareId
 * joins the two with a dash.
 */
namespace SwiftEncryption.Hardware
{
    using System.Management;

    public class SerialNums
    {
        public static string GetProcessorId()
        {
            using (var mos = new ManagementObjectSearcher("select ProcessorId from Win32_Processor"))
            {
                foreach (ManagementObject mo in mos.Get())
                {
                    return mo["ProcessorId"]?.ToString();
                }
            }
            return string.Empty;
        }

        // Get Motherboard Serial Number
        public static string GetMotherboardSerial()
        {
            using (var mos = new ManagementObjectSearcher("select SerialNumber from Win32_BaseBoard"))
            {
                foreach (ManagementObject mo in mos.Get())
                {
                    return mo["SerialNumber"]?.ToString();
                }
            }
            return string.Empty;
        }

        // Combine Both ID and Serial
        public static string GetUniqueHardwareId()
        {
            string cpuId = GetProcessorId();
            string motherboardSerial = GetMotherboardSerial();
            // A null part concatenates as empty, so "ABC" and null give "ABC-".
            return cpuId + "-" + motherboardSerial;
        }
    }
}
