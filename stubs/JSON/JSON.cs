// Stand-in for the outside JSON library that the parts call as JSON.JSON (JsonEncode / JsonDecode,
// with Hashtable for objects and ArrayList for arrays). It hands the work on to Newtonsoft.Json.
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JSON
{
    public static class JSON
    {
        public static string JsonEncode(object vrpObject)
        {
            return JsonConvert.SerializeObject(vrpObject);
        }

        /// <summary>Objects become Hashtable, arrays ArrayList, strings string; null when the text is not JSON.</summary>
        public static object JsonDecode(string vrpJson)
        {
            try
            {
                using (JsonTextReader lcr_Reader = new JsonTextReader(new System.IO.StringReader(vrpJson)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
                    return Convert(JToken.ReadFrom(lcr_Reader));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object Convert(JToken vrpToken)
        {
            switch (vrpToken.Type)
            {
                case JTokenType.Object:
                    Hashtable lht_Object = new Hashtable();
                    foreach (JProperty lcp_Property in ((JObject)vrpToken).Properties())
                        lht_Object[lcp_Property.Name] = Convert(lcp_Property.Value);
                    return lht_Object;
                case JTokenType.Array:
                    ArrayList lal_Array = new ArrayList();
                    foreach (JToken lct_Item in (JArray)vrpToken)
                        lal_Array.Add(Convert(lct_Item));
                    return lal_Array;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)vrpToken).Value;
            }
        }
    }
}
