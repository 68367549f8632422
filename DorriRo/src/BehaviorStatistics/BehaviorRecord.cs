/*
 * Defines the record part of the behavior JSON: an app status with a format, resource and license
 * details, and a list of actions. Each is written under a short JsonProperty key. As in the
 * header, code can set these values but cannot read them back.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
namespace DorriRo.BehaviorStatistics
{
    public class BehaviorRecord
    {
        [JsonProperty(PropertyName = "rdr")]
        public RecordAppStatus RecordAppStatus { set; private get; }

        [JsonProperty(PropertyName = "res")]
        public RecordResInfo RecordResInfo { set; private get; }

        [JsonProperty(PropertyName = "act")]
        public List<RecordAct> RecordActs { set; private get; }
    }
    public class RecordAppStatus
    {

        [JsonProperty(PropertyName = "fmt")]
        public string Format { set; private get; }
    }
    /// <summary>
    /// With OptOut, every public property is written unless it is marked JsonIgnore. The ids below
    /// are left out when null, while bn and ft are written even when null.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class RecordResInfo
    {
        [JsonProperty(PropertyName = "rid", NullValueHandling = NullValueHandling.Ignore)]
        public string LicenseUid { set; private get; }

        [JsonProperty(PropertyName = "as", NullValueHandling = NullValueHandling.Ignore)]
        public string LicenseAssignor { set; private get; }

        [JsonProperty(PropertyName = "rt", NullValueHandling = NullValueHandling.Ignore)]
        public string LicenseUriType { set; private get; }

        [JsonProperty(PropertyName = "ru", NullValueHandling = NullValueHandling.Ignore)]
        public string LicenseUri { set; private get; }

        [JsonProperty(PropertyName = "fid", NullValueHandling = NullValueHandling.Ignore)]
        public string AssetUID { set; private get; }

        [JsonProperty(PropertyName = "bn")]
        public string AssetName { set; private get; }

        [JsonProperty(PropertyName = "ft")]
        public string AsserFormat { set; private get; }

        /// <summary>
        /// JsonIgnore takes precedence over JsonProperty, so neither this property nor the next two
        /// ever appears in the output.
        /// </summary>
        [JsonProperty(PropertyName = "ct")]
        [JsonIgnore]
        public string TotalCount { set; private get; }

        [JsonIgnore]
        [JsonProperty(PropertyName = "pg")]
        public string ReadNums { set; private get; }

        [JsonProperty(PropertyName = "st")]
        [JsonIgnore]
        public string RReadTime { set; private get; }
    }
    [JsonObject(MemberSerialization.OptOut)]
    public class RecordAct
    {

        [JsonProperty(PropertyName = "on")]
        public string OperationTime { set; private get; }

        [JsonProperty(PropertyName = "op")]
        public string OperationType { set; private get; }

        /// <summary>
        /// This is ignored like the page fields above, so each action is written with only its "on"
        /// and "op" keys.
        /// </summary>
        [JsonProperty(PropertyName = "pg")]
        [JsonIgnore]
        public string OperationPage { set; private get; }
    }
}
