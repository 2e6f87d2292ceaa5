/*
 * Tests that CommandClientApplicationConstants reflects whatever identity was last set in the
 * native CommandClientSign library. A set identity comes back as given, with its Base64 signature
 * decoded back to the same bytes. With no identity set, the app ID is an empty string and the
 * signature is null. Signature text that is not Base64 throws FormatException. The tests that set
 * an identity clear it in finally, so later tests start without one.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace Spotlight.Wpf.Tests
{
    /// <summary>
    /// The client app ID and signature that login hands to Site.Initialize, read from the stand-in
    /// of the native signing library through CommandClientApplicationConstants.
    /// </summary>
    public class ClientIdentityTests
    {
        /// <summary>
        /// The import resolves the library from the x64 folder with the cdecl convention, so only a
        /// 64-bit test process can load it.
        /// </summary>
        [DllImport("x64\\CommandClientSign.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetTestIdentity(string appId, string signatureBase64);

        [Fact]
        public void GivenIdentityIsReadAndTheSignatureDecoded()
        {
            byte[] signature = { 0, 1, 127, 128, 255 };
            SetTestIdentity("spotlight-client-ü", Convert.ToBase64String(signature));
            try
            {
                Assert.Equal("spotlight-client-ü", CommandClientApplicationConstants.ClientAppID);
                Assert.Equal(signature, CommandClientApplicationConstants.SIGNATURE);
            }
            finally
            {
                SetTestIdentity(null, null);
            }
        }

        [Fact]
        public void WithoutIdentityTheAppIdIsEmptyAndTheSignatureNull()
        {
            SetTestIdentity(null, null);

            Assert.Equal(string.Empty, CommandClientApplicationConstants.ClientAppID);
            Assert.Null(CommandClientApplicationConstants.SIGNATURE);
        }

        [Fact]
        public void MalformedSignatureTextThrows()
        {
            SetTestIdentity("spotlight-client", "not base64!");
            try
            {
                Assert.Throws<FormatException>(() => CommandClientApplicationConstants.SIGNATURE);
            }
            finally
            {
                SetTestIdentity(null, null);
            }
        }
    }
}
