// Stand-in for Plugin.Fingerprint's CrossFingerprint (Plugin.Fingerprint, which NuGet here doesn't
// serve): the device's biometric prompt. The host (the phone's stand-in) sets Current; until it
// does, the device has no biometrics and every prompt ends not authenticated.
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; set; } = new SemBiometria();

        private class SemBiometria : IFingerprint
        {
            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
            {
                return Task.FromResult(new FingerprintAuthenticationResult { Authenticated = false });
            }
        }
    }
}
