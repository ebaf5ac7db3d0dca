/*
 * A province with its id, name and the territories that carry its id.
 */
using System.Collections.Generic;

namespace Entities
{
    public class Province_T
    {
        public int Pro_ID { get; set; }
        public string Pro_Name { get; set; }
        public IList<Territory_T> TerritoryList { get; set; }
    }
}
