using System;

namespace Spotlight.Wpf
{
    static class CommandSignConnectionFactory
    {
        /// <summary>
        /// This method will return the implementation of ICommandSignConnection relevant
        /// to whether this application is built for 32-bit or 64-bit architecture.
        /// </summary>
        internal static ICommandSignConnection CreateConnection()
        {
            ICommandSignConnection connection = null;

            // The native library must match the process bitness, or loading it fails at the first
            // call.
            if(Environment.Is64BitProcess)
            {
                connection = new CommandSignDllx64Connection();
            }
            else
            {
                connection = new CommandSignDllx86Connection();
            }

            return connection;
        }
    }
}
