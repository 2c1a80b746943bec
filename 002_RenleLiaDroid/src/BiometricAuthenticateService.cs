using System.Threading.Tasks;
using RenleLia.Custom;
using Xamarin.Forms;

[assembly: Dependency(typeof(RenleLia.Droid.BiometricAuthenticateService))]
namespace RenleLia.Droid
{
    /// <summary>
    /// The device's biometric check. This device has no fingerprint hardware, so fingerprint login
    /// is never available and no authentication succeeds.
    /// </summary>
    public class BiometricAuthenticateService : IBiometricAuthenticateService
    {
        public string GetAuthenticationType() => "None";

        public bool iOSBioEnabled() => false;

        public bool fingerprintEnabled() => false;

        public Task<bool> AuthenticateUserIDWithTouchID() => Task.FromResult(false);
    }
}
