/*
 * Mirror of the 64-bit connection that binds the same four exports from the x86 build of the
 * signing library, which the factory picks in 32-bit processes.
 */
using System.Runtime.InteropServices;
using System.Security;


namespace Spotlight.Wpf
{
    internal class CommandSignDllx86Connection : ICommandSignConnection
    {
        
        /// <summary>
        /// These declarations differ from the 64-bit class only in the library path; they share its
        /// calling convention and one-byte bool return.
        /// </summary>
        [DllImport("x86\\CommandClientSign.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReadSignature(byte[] dest);

        [DllImport("x86\\CommandClientSign.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSignature_Size(ref int destSize);


        [DllImport("x86\\CommandClientSign.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReadClientAppID(byte[] dest);

        [DllImport("x86\\CommandClientSign.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetClientAppID_Size(ref int destSize);

        public bool GetClientSignatureSize(ref int size)
        {
           return GetSignature_Size(ref size);
        }

        public bool ReadClientSignature(byte[] dest)
        {
            return ReadSignature(dest);
        }

        /// <summary>
        /// Writes the required buffer size into size; callers allocate that many bytes before
        /// calling ReadClientID.
        /// </summary>
        public bool GetClientAppIDSize(ref int size)
        {
            return GetClientAppID_Size(ref size);
            
        }

        /// <summary>
        /// Returns false on failure, in which case ClientAppID yields an empty string.
        /// </summary>
        public bool ReadClientID(byte[] dest)
        {
            return ReadClientAppID(dest);
        }
    }
}
