/*
 * Holds the label for an alarm's type, nested in each row.
 */
namespace Entities
{
    public class AlarmType_T
    {
        public string Description { get; set; }
    }
}
