/*
 * A territory row: its province id, own id and name.
 */
namespace Entities
{
    public class Territory_T
    {
        public int PROV_ID { get; set; }
        public int TERRITORY_ID { get; set; }
        public string TERRITORY_NAME { get; set; }
    }
}
