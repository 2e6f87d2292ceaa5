namespace Spotlight.Wpf
{
    /// <summary>
    /// Reads the client's app ID and signature from the native signing library. Each size query
    /// gives the length of the buffer that the matching read fills.
    /// </summary>
    interface ICommandSignConnection
    {
        bool GetClientSignatureSize(ref int size);

        bool ReadClientSignature(byte[] dest);

        bool GetClientAppIDSize(ref int size);

        bool ReadClientID(byte[] dest);
    }
}
