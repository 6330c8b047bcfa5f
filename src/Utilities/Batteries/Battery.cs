/*
 * Finds the present battery devices through SetupAPI and queries each one with DeviceIoControl by
 * its device path. FindAll walks the device-interface list and builds a Battery for each entry.
 * Each constructor queries the battery's information at once, so design and full-charge capacities
 * are fixed when the object is created. Every query opens a fresh handle, asks for the battery's
 * tag, sends the requested IOCTL with an input struct built from that tag, and closes the handle.
 * As a result, no handle is held between status reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using BatteryBar.Utilities.Win32;

namespace BatteryBar.Utilities.Batteries
{
    public interface IBattery
    {
        BatteryDetails Details { get; }
    }

    public class Battery : IBattery
    {
        private readonly string _devicePath;

        private Battery(string devicePath)
        {
            _devicePath = devicePath;
            // The device is opened and queried here, so creating a Battery throws Win32Exception
            // when the device cannot be opened or does not answer.
            NativeMethods.BATTERY_INFORMATION information = Query<NativeMethods.BATTERY_INFORMATION>(NativeMethods.IOCTL_BATTERY_QUERY_INFORMATION, tag => new NativeMethods.BATTERY_QUERY_INFORMATION { BatteryTag = tag });
            Details = new BatteryDetails(information.DesignedCapacity, information.FullChargedCapacity);
        }

        public BatteryDetails Details { get; }

        /// <summary>
        /// Opens the device again on each call and sends BATTERY_WAIT_STATUS carrying the current
        /// tag as input.
        /// </summary>
        internal NativeMethods.BATTERY_STATUS ReadStatus() => Query<NativeMethods.BATTERY_STATUS>(NativeMethods.IOCTL_BATTERY_QUERY_STATUS, tag => new NativeMethods.BATTERY_WAIT_STATUS { BatteryTag = tag });

        internal static List<IBattery> FindAll()
        {
            List<IBattery> batteries = new List<IBattery>();
            Guid guid = NativeMethods.GUID_DEVCLASS_BATTERY;
            IntPtr deviceInfoSet = NativeMethods.SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, NativeMethods.DIGCF_PRESENT_DEVICEINTERFACE);
            // An invalid set handle means nothing was enumerated, and the error surfaces as a
            // Win32Exception before the try block, so there is nothing to destroy.
            if (deviceInfoSet == NativeMethods.INVALID_HANDLE_VALUE) throw new Win32Exception();
            try
            {
                NativeMethods.SP_DEVICE_INTERFACE_DATA data = new NativeMethods.SP_DEVICE_INTERFACE_DATA();
                // The enumeration call reads cbSize, so it must hold the struct's marshalled size
                // before the first call.
                data.cbSize = Marshal.SizeOf(data);
                // The loop ends at the first index for which enumeration returns false, which
                // happens past the last interface and also on any other enumeration failure.
                for (int i = 0; NativeMethods.SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref guid, i, ref data); i++)
                {
                    int size;
                    // With a null buffer this call only reports the required size in size; its
                    // false return is expected and is not checked.
                    NativeMethods.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref data, IntPtr.Zero, 0, out size, IntPtr.Zero);
                    IntPtr detail = Marshal.AllocHGlobal(size);
                    try
                    {
                        // SP_DEVICE_INTERFACE_DETAIL_DATA's cbSize: a DWORD and one character, padded on 64-bit.
                        Marshal.WriteInt32(detail, IntPtr.Size == 8 ? 8 : 4 + Marshal.SystemDefaultCharSize);
                        // The second call fills the buffer allocated with the size reported above.
                        if (!NativeMethods.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref data, detail, size, out size, IntPtr.Zero)) throw new Win32Exception();
                        // The device path text begins right after the 4-byte cbSize field, so it
                        // is read from detail + 4.
                        batteries.Add(new Battery(Marshal.PtrToStringAuto(detail + 4)));
                    }
                    finally
                    {
                        // The buffer is freed even when the detail call or the Battery constructor
                        // throws.
                        Marshal.FreeHGlobal(detail);
                    }
                }
            }
            finally
            {
                // Runs on every path, including a throw from one Battery, which abandons the whole
                // list.
                NativeMethods.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            return batteries;
        }

        /// <summary>
        /// The input factory receives the battery tag, because the tag is only known after the
        /// device answers IOCTL_BATTERY_QUERY_TAG on this same handle.
        /// </summary>
        private T Query<T>(uint ioControlCode, Func<uint, object> input)
        {
            IntPtr device = NativeMethods.CreateFile(_devicePath, NativeMethods.GENERIC_READ_WRITE, NativeMethods.FILE_SHARE_READ_WRITE, IntPtr.Zero, NativeMethods.OPEN_EXISTING, 0, IntPtr.Zero);
            if (device == NativeMethods.INVALID_HANDLE_VALUE) throw new Win32Exception();
            try
            {
                // The inner Control call runs first and returns the tag. The factory turns the tag
                // into the input struct, and the outer call sends the requested code with that
                // struct.
                return Control<T>(device, ioControlCode, input(Control<uint>(device, NativeMethods.IOCTL_BATTERY_QUERY_TAG, 0u)));
            }
            finally
            {
                NativeMethods.CloseHandle(device);
            }
        }

        /// <summary>
        /// Sizes the input buffer by the runtime layout of the boxed input and the output buffer by
        /// T. Both buffers are freed in finally, so a failed call leaks neither.
        /// </summary>
        private static T Control<T>(IntPtr device, uint ioControlCode, object input)
        {
            int inSize = Marshal.SizeOf(input), outSize = Marshal.SizeOf(typeof(T)), returned;
            IntPtr inBuffer = Marshal.AllocHGlobal(inSize), outBuffer = Marshal.AllocHGlobal(outSize);
            try
            {
                Marshal.StructureToPtr(input, inBuffer, false);
                // A false return from DeviceIoControl becomes a Win32Exception; BatteryManager's
                // timer catches it and rediscovers the batteries.
                if (!NativeMethods.DeviceIoControl(device, ioControlCode, inBuffer, inSize, outBuffer, outSize, out returned, IntPtr.Zero)) throw new Win32Exception();
                return (T)Marshal.PtrToStructure(outBuffer, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(inBuffer);
                Marshal.FreeHGlobal(outBuffer);
            }
        }
    }
}
