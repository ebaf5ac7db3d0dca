/*
 * Severity of an alarm; INDETERMINATE is what unknown levels become.
 */
namespace Entities
{
    public enum AlarmServerity_T
    {
        CRITICAL,
        MAJOR,
        MINOR,
        WARNING,
        INDETERMINATE
    }
}
