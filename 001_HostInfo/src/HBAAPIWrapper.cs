/*
 * Wraps native HBA and storage-management library calls so managed code can count host bus
 * adapters, read an adapter's name by index, open it for a handle, and read its attribute block,
 * or look up Fibre Channel and iSCSI initiator details by SCSI port, target and bus. The expected
 * order is count, then name by index, then open by that name, then pass the returned handle to
 * GetAdapterAttributes. Native status values come back as UInt32 and are compared against 0 for
 * success. Most steps also show message boxes with intermediate values.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace HostInfo
{
    public static class HBAAPIWrapper
    {
        [DllImport("hbaapi.dll")]
        public static extern int HBA_GetNumberOfAdapters();
        /// <summary>
        /// The native side writes the name into the StringBuilder's buffer, so the caller must size
        /// its capacity first; GetAdapterName uses 256.
        /// </summary>
        [DllImport("hbaapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 HBA_GetAdapterName(int adapterIndex, StringBuilder adapterName);
        [DllImport("hbaapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 HBA_OpenAdapter(StringBuilder adapterName);
        /// <summary>
        /// Takes a raw pointer to an unmanaged block that the native call fills with the
        /// HBA_AdapterAttributes layout.
        /// </summary>
        [DllImport("hbaapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 HBA_GetAdapterAttributes(UInt32 adapterHandle, IntPtr ptr1);
        [DllImport("hbaapi.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void HBA_RefreshInformation(UInt32 adapterHandle);

        /// <summary>
        /// Both Ex functions write ANSI text into caller buffers, and the int after each buffer
        /// tells the native side that buffer's size.
        /// </summary>
        [DllImport("dsmmgmt.dll", CharSet = CharSet.Auto)]
        public static extern void GetFcAdapterInfoEx(UInt32 scsiPort, UInt32 scsiTarget, UInt32 scsiBus,
                                      [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder hbaWWN, int sizeWWN,
                                      [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder hbaName, int sizeName);

        [DllImport("dsmmgmt.dll", CharSet = CharSet.Auto)]
        public static extern void GetISCSIAdapterInfoEx(UInt32 scsiPort, UInt32 scsiTarget, UInt32 scsiBus,
                                      [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder initiatorAddress, int sizeWWN,
                                      [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder initiatorName, int sizeName);

        /// <summary>
        /// Pack 1 with sequential layout keeps the 8 WWN bytes inline with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class HBA_WWN
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] wwn;
        }

        /// <summary>
        /// PtrToStructure reads fields in declaration order, so field order, SizeConst values and
        /// Pack 1 decide each field's byte offset in the native block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class HBA_AdapterAttributes
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string Manufacturer;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string SerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Model;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string ModelDescription;
            /// <summary>
            /// Must hold an 8-byte array before StructureToPtr runs; GetAdapterAttributes sets this
            /// up.
            /// </summary>
            public HBA_WWN NodeWWN;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string NodeSymbolicName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string HardwareVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string OptionROMVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string FirmwareVersion;
            public UInt32 VendorSpecificID;
            public UInt32 NumberOfPorts;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DriverName;
        }

        /// <summary>
        /// Numeric meanings of HBA status values; 0 is the success value the methods test for.
        /// </summary>
        private enum HBA_STATUS
        {
            HBA_STATUS_OK = 0,
            HBA_STATUS_ERROR = 1,
            HBA_STATUS_ERROR_NOT_SUPPORTED = 2,
            HBA_STATUS_ERROR_INVALID_HANDLE = 3,
            HBA_STATUS_ERROR_ARG = 4,
            HBA_STATUS_ERROR_ILLEGAL_WWN = 5,
            HBA_STATUS_ERROR_ILLEGAL_INDEX = 6,
            HBA_STATUS_ERROR_MORE_DATA = 7,
            HBA_STATUS_ERROR_STALE_DATA = 8,
            HBA_STATUS_SCSI_CHECK_CONDITION = 9
        }

        public static int GetNumberOfAdapters()
        {
            int adapters = 0;
            adapters = HBA_GetNumberOfAdapters();
            return adapters;
        }

        public static string GetAdapterName(int adapterIndex)
        {
            // Starts at 1 so an exception from the native call still counts as failure: the catch
            // leaves status at 1 and the check below reports "returned status 1".
            UInt32 status = 1;
            StringBuilder adapterName = new StringBuilder(256);
            System.Windows.Forms.MessageBox.Show("Inside GetAdapterName Index " + adapterIndex);

            try
            {
                status = HBA_GetAdapterName(adapterIndex, adapterName);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Caught exception HBA_GetAdapterName");
                System.Windows.Forms.MessageBox.Show(e.Message + e.StackTrace);
            }

            if (status != 0)
                System.Windows.Forms.MessageBox.Show("HBA_GetAdapterName returned status " + status);

            // Returns whatever the buffer holds even when status is non-zero, which is an empty
            // string if nothing was written.
            return adapterName.ToString();
        }

        public static UInt32 OpenAdapter(string adapterName)
        {
            UInt32 adapterHandle = 0;
            // Copies the name into a StringBuilder so it is passed to native code as an ANSI
            // character buffer.
            StringBuilder name = new StringBuilder(adapterName);
            // The value comes back unchecked and is returned as-is for use with
            // GetAdapterAttributes.
            adapterHandle = HBA_OpenAdapter(name);
            System.Windows.Forms.MessageBox.Show("Handle for adapter " + adapterName + " " + adapterHandle);
            return adapterHandle;
        }

        public static HBA_AdapterAttributes GetAdapterAttributes(UInt32 adapterHandle)
        {
            // Builds a blank structure, copies it into unmanaged memory, lets native code fill it,
            // then copies it back and frees the memory.
            HBA_AdapterAttributes attrs = new HBA_AdapterAttributes();
            HBA_WWN wwn = new HBA_WWN();
            // Sized to match the SizeConst of 8 on HBA_WWN so the nested array fits its fixed
            // slot.
            wwn.wwn = new byte[8];
            attrs.NodeWWN = wwn;
            IntPtr ptr1 = Marshal.AllocHGlobal(Marshal.SizeOf(attrs));
            // fDeleteOld is false because the block is freshly allocated and holds no earlier
            // structure to release.
            Marshal.StructureToPtr(attrs, ptr1, false);

            System.Windows.Forms.MessageBox.Show("Calling hba_getadapterattributes");

            UInt32 status = HBAAPIWrapper.HBA_GetAdapterAttributes(adapterHandle, ptr1);
            if (status != 0)
                System.Windows.Forms.MessageBox.Show("Error " + status + " from HBA_GetAdapterAttributes");

            // Copies back even after a non-zero status, so attrs may still hold the blank values
            // written before the call.
            Marshal.PtrToStructure(ptr1, attrs);
            // Freed only after PtrToStructure, which has already copied every string into managed
            // fields.
            Marshal.FreeHGlobal(ptr1);

            System.Windows.Forms.MessageBox.Show("Number of ports = " + attrs.NumberOfPorts);
            System.Windows.Forms.MessageBox.Show("model = " + attrs.Model);
            System.Windows.Forms.MessageBox.Show("model description= " + attrs.ModelDescription);
            System.Windows.Forms.MessageBox.Show("driver version " + attrs.DriverVersion);
            // BitConverter.ToString gives hyphen-separated hex pairs, so bytes 0x10, 0x00, 0xAB
            // become "10-00-AB".
            System.Windows.Forms.MessageBox.Show("WWN " + BitConverter.ToString(attrs.NodeWWN.wwn));
            System.Windows.Forms.MessageBox.Show("Vendor specific id " + attrs.VendorSpecificID);

            return attrs;
        }

        /// <summary>
        /// Passes a fixed size of 256 for both buffers, so callers should create both
        /// StringBuilders with capacity of at least 256.
        /// </summary>
        public static void GetFcpAdapterInfo(UInt32 scsiPort, UInt32 scsiTarget, UInt32 scsiBus, StringBuilder hbaWWN, StringBuilder hbaName)
        {
            GetFcAdapterInfoEx(scsiPort, scsiTarget, scsiBus, hbaWWN, 256, hbaName, 256);
        }

        /// <summary>
        /// Same contract as the Fibre Channel path, but fills the initiator address and initiator
        /// name; both buffers are declared as 256 in size.
        /// </summary>
        public static void GetIscsiAdapterInfo(UInt32 scsiPort, UInt32 scsiTarget, UInt32 scsiBus, StringBuilder hbaWWN, StringBuilder hbaName)
        {
            GetISCSIAdapterInfoEx(scsiPort, scsiTarget, scsiBus, hbaWWN, 256, hbaName, 256);
        }
    }
}
