/*
 * Defines the header of the behavior JSON: a version plus user and device parts, each written
 * under a short key from JsonProperty. Setters are public and getters are private. Json.NET still
 * reads these getters because the properties carry JsonProperty.
 */
using Newtonsoft.Json;
using DorriRo.DeviceInfo;
using DorriRo.KitOperator;
namespace DorriRo.BehaviorStatistics
{
    public class BehaviorHeader
    {

        [JsonProperty(PropertyName = "ver")]
        public string HeaderVersion { set; private get; }

        [JsonProperty(PropertyName = "usr")]
        public HeaderUser HeaderUser { set; private get; }

        [JsonProperty(PropertyName = "dev")]
        public HeaderDev HeaderDev { set; private get; }

    }
    /// <summary>
    /// Wraps the uuid so it is written as a nested "usr" object.
    /// </summary>
    public class HeaderUser
    {

        [JsonProperty(PropertyName = "uuid")]
        public string uuid { set; private get; }

    }
    public class HeaderDev
    {
        [JsonProperty(PropertyName = "os")]
        public string SystemInfo { set; private get; }

        [JsonProperty(PropertyName = "ds")]
        public string Resolution { set; private get; }

        [JsonProperty(PropertyName = "rd")]
        public string AppInfo { set; private get; }
    }
}
