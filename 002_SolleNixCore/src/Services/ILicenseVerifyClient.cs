/*
 * ILicenseVerifyClient checks an email and license key pair asynchronously and returns a
 * LicenseVerifyResult.
 */
namespace SolleNix.Core.Services;

public interface ILicenseVerifyClient
{
    Task<LicenseVerifyResult> VerifyAsync(string email, string key);
}
