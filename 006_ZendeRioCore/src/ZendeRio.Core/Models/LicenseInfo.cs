/*
 * License record holding a hardware hash, issue date, customer name, signature and a validity
 * flag.
 */
namespace ZendeRio.Core.Models;

public class LicenseInfo
{
    public string HardwareHash { get; set; } = string.Empty;
    public DateTime IssueDate { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    /// <summary>
    /// A plain settable flag; nothing in this class checks the signature or the hash.
    /// </summary>
    public bool IsValid { get; set; }
    public string Signature { get; set; } = string.Empty;
}
