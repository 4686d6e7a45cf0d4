/*
 * Defines three severity levels for remarks, from information up to error.
 */
namespace SyveVex
{
    public enum RemarkLevel
    {
        Information,
        Warning,
        Error
    }
}
