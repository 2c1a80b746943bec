using System.Threading.Tasks;

namespace RenleLia.Custom
{
    /// <summary>
    /// The device's fingerprint / Face ID check for the saved-user login. The platform head
    /// implements it and registers it with DependencyService.
    /// </summary>
    public interface IBiometricAuthenticateService
    {
        /// <summary>
        /// "TouchId", "FaceId" or "PassCode" (iOS).
        /// </summary>
        string GetAuthenticationType();
        bool iOSBioEnabled();
        bool fingerprintEnabled();
        Task<bool> AuthenticateUserIDWithTouchID();
    }
}
