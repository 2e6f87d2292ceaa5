/*
 * Binds the four exports of the 64-bit signing library and exposes them through
 * ICommandSignConnection with one-line pass-through methods.
 */
using System.Runtime.InteropServices;
using System.Security;


namespace Spotlight.Wpf
{
    /// <summary>
    /// This class is used to access the methods in the signed dll module for 64-bit processes.
    /// </summary>
    class CommandSignDllx64Connection: ICommandSignConnection
    {
        
        /// <summary>
        /// Cdecl matches the native export, and I1 marshals the return as a one-byte bool.
        /// SuppressUnmanagedCodeSecurity skips the per-call security stack walk. The library is
        /// named by a path under an x64 folder.
        /// </summary>
        [DllImport("x64\\CommandClientSign.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReadSignature(byte[] dest);

        [DllImport("x64\\CommandClientSign.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSignature_Size(ref int destSize);


        [DllImport("x64\\CommandClientSign.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReadClientAppID(byte[] dest);

        [DllImport("x64\\CommandClientSign.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetClientAppID_Size(ref int destSize);

        public bool GetClientSignatureSize(ref int size)
        {
           return GetSignature_Size(ref size);
        }

        /// <summary>
        /// The native side writes into dest, so dest must first be sized from
        /// GetClientSignatureSize.
        /// </summary>
        public bool ReadClientSignature(byte[] dest)
        {
            return ReadSignature(dest);
        }

        /// <summary>
        /// The size comes back through the ref argument, and the bool reports whether the query
        /// succeeded.
        /// </summary>
        public bool GetClientAppIDSize(ref int size)
        {
            return GetClientAppID_Size(ref size);
            
        }

        public bool ReadClientID(byte[] dest)
        {
            return ReadClientAppID(dest);
        }
    }
}
