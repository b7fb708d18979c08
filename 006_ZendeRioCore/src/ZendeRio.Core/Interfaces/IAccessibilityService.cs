/*
 * Exposes, as a read-only flag, whether a screen reader is currently active.
 */
namespace ZendeRio.Core.Interfaces;

public interface IAccessibilityService
{
    public bool IsScreenReaderActive { get; }
}
