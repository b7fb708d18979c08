/*
 * Activates from a license file, reports activation state and hardware hash, and returns the
 * current license, which may be null.
 */
using ZendeRio.Core.Models;

namespace ZendeRio.Core.Interfaces;

public interface ILicensingService
{
    public Task<bool> IsActivatedAsync();
    public string GetHardwareHash();
    public Task<LicenseInfo> ActivateAsync(string filePath);
    public Task<LicenseInfo?> GetCurrentLicenseAsync();
    public void EnsureActive();
}
