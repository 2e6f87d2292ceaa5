using System.Net.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace Spotlight.Wpf.Tests
{
    /// <summary>
    /// The check that ApplicationLogic hands to ServicePointManager for every server connection,
    /// login's included. ApplicationLogic needs a layout to be built, so the check is reached
    /// through an object whose constructor has not run; the check reads none of its fields.
    /// </summary>
    public class ServerCertificateTests
    {
        private static bool Validate(SslPolicyErrors errors)
        {
            object logic = RuntimeHelpers.GetUninitializedObject(typeof(ApplicationLogic));
            MethodInfo check = typeof(ApplicationLogic).GetMethod("ValidateServerCertficate", BindingFlags.Instance | BindingFlags.NonPublic);
            return (bool)check.Invoke(logic, new object[] { null, null, null, errors });
        }

        [Fact]
        public void OnlyATrustedCertificateForTheHostIsAccepted()
        {
            Assert.True(Validate(SslPolicyErrors.None));
            Assert.False(Validate(SslPolicyErrors.RemoteCertificateNameMismatch));
            Assert.False(Validate(SslPolicyErrors.RemoteCertificateChainErrors));
        }
    }
}
