/*
 * Finds the parent of a process in two ways: one overload asks ntdll's NtQueryInformationProcess
 * for the basic-information record of a given process, and the other queries WMI's Win32_Process
 * for the current process. Both turn the parent id into a Process through GetProcessById, and both
 * return null when no running process has that id.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;

namespace SwiftProsessHelper.Tools
{

    public static class ProcessExtensions
    {
        // رابط به ntdll.dll برای دسترسی به NtQueryInformationProcess
        private static class NativeMethods
        {
            [DllImport("ntdll.dll")]
            public static extern int NtQueryInformationProcess(
                IntPtr processHandle,
                int processInformationClass,
                ref ProcessBasicInformation processInformation,
                int processInformationLength,
                out int returnLength);

            /// <summary>
            /// The sequential layout has six pointer-sized fields to match the record that
            /// information class 0 fills, so Marshal.SizeOf gives 48 bytes in a 64-bit process and
            /// 24 in a 32-bit one.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct ProcessBasicInformation
            {
                public IntPtr ExitStatus;
                public IntPtr PebBaseAddress;
                public IntPtr AffinityMask;
                public IntPtr BasePriority;
                public UIntPtr UniqueProcessId;
                public IntPtr InheritedFromUniqueProcessId;
            }
        }

        public static Process GetParentProcess(this Process process)
        {
            // استفاده از NtQueryInformationProcess برای دریافت شناسه فرآیند والد
            var pbi = new NativeMethods.ProcessBasicInformation();
            int status = NativeMethods.NtQueryInformationProcess(
                process.Handle,
                0, // ProcessBasicInformation
                ref pbi,
                Marshal.SizeOf(pbi),
                out _);

            // A nonzero NTSTATUS means the record was not filled and its parent id has no meaning,
            // so the method throws instead of returning null.
            if (status != 0)
                throw new Exception($"NtQueryInformationProcess failed with status 0x{status:X}");

            try
            {
                return Process.GetProcessById(pbi.InheritedFromUniqueProcessId.ToInt32());
            }
            catch (ArgumentException)
            {
                return null; // فرآیند والد دیگر وجود ندارد
            }
        }

        /// <summary>
        /// دریافت فرآیند والد (Parent Process) از فرآیند اجرا شده
        /// </summary>
        /// <returns>فرآیند والد یا null</returns>
        public static Process GetParentProcess()
        {
            int currentProcessId = Process.GetCurrentProcess().Id;

            // The WMI path keys Win32_Process on its Handle property, which holds the process id
            // as a string, and Get loads the instance before ParentProcessId is read.
            using (ManagementObject mo = new ManagementObject($"win32_process.handle='{currentProcessId}'"))
            {
                mo.Get();
                int parentProcessId = Convert.ToInt32(mo["ParentProcessId"]);
                try
                {
                    return Process.GetProcessById(parentProcessId);
                }
                catch (ArgumentException)
                {
                    return null; // the parent has already exited
                }
            }
        }

    }
}
