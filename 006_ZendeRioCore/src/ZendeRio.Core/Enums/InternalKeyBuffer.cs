/*
 * Holds one public static string field that any code can read or reassign, as it is not readonly.
 */
namespace ZendeRio.Core.Enums;

public static class InternalKeyBuffer
{
    public static string _k3 = "YOUR_KEY_PART_3_HERE";
}
