/*
 * Builds a value of type T from raw bytes: the bytes are copied into a temporary unmanaged buffer,
 * and the interop marshaller then lays them out as T.
 */
using System;
using System.Runtime.InteropServices;

namespace BrilaNo
{
    public class ParserStruct<T>
    {
        public static void ByteArrayToStructure(Byte[] bytearray, ref T obj)
        {
            // The byte count is obj's own marshalled size, so obj must already have the wanted
            // layout, and the array must hold at least that many bytes.
            int rawsize = Marshal.SizeOf(obj);
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            try
            {
                Marshal.Copy(bytearray, 0, buffer, rawsize);
                obj = (T)Marshal.PtrToStructure(buffer, typeof(T));
            }
            finally
            {
                // Freeing in finally releases the unmanaged buffer even when Copy or
                // PtrToStructure throws.
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static void ByteArrayToStructure(Byte[] bytearray, int index, ref T obj)
        {
            int rawsize = Marshal.SizeOf(obj);
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            try
            {
                // Reads rawsize bytes starting at index, so bytearray needs index + rawsize bytes.
                Marshal.Copy(bytearray, index, buffer, rawsize);
                obj = (T)Marshal.PtrToStructure(buffer, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
