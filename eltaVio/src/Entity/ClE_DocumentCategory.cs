/*
 * Document category read from JSON. The JsonProperty attributes map the dca_ keys onto these
 * properties, so renaming a property does not change which key it reads.
 */
using Newtonsoft.Json;

namespace eltaVio.Entity
{
    public class ClE_DocumentCategory
    {
        [JsonProperty("dca_id")]
        public int Id { get; set; }

        [JsonProperty("dca_name")]
        public string Name { get; set; }

        [JsonProperty("dca_val")]
        public decimal Value { get; set; }

        [JsonProperty("dca_Description")]
        public string Description { get; set; }
    }
}
