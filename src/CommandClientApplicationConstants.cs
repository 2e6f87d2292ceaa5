/*
 * Reads the client app ID and client signature from the native signing library, through a
 * connection picked once per process for its bitness.
 */
using System;
using System.Text;

namespace Spotlight.Wpf
{
    class CommandClientApplicationConstants
    {
        private static ICommandSignConnection connection = CommandSignConnectionFactory.CreateConnection();

        internal static string ClientAppID
        {
            get
            {
                // The size is queried first so the buffer fits; with a null connection the size
                // stays 0 and success is null, giving an empty string.
                int destSize = 0;

                connection?.GetClientAppIDSize(ref destSize);

                byte[] dest = new byte[destSize];

                var success = connection?.ReadClientID(dest);

                if (success == true)
                {
                    string appID = Encoding.UTF8.GetString(dest);
                    return appID;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        internal static byte[] SIGNATURE
        {
            get
            {
                int destSize = 0;
                connection?.GetClientSignatureSize(ref destSize);

                byte[] dest = new byte[destSize];

                var success = connection?.ReadClientSignature(dest);

                if (success == true)
                {
                    // The stored bytes are UTF-8 base64 text, decoded here to raw bytes; text that
                    // is not valid base64 throws FormatException.
                    byte[] base64Bytes = Convert.FromBase64String(Encoding.UTF8.GetString(dest));
                    return base64Bytes;
                }
                else
                {
                    return null;
                }
            }
        }

    }
}
