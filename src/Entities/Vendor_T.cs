/*
 * A vendor's code with the description shown for each alarm.
 */
namespace Entities
{
    public class Vendor_T
    {
        public string VendorCode { get; set; }
        public string Description { get; set; }
    }
}
