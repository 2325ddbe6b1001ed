/*
 * Adds two float energy values, read under their EDFRELAY_ names, to the averaged sample. It keeps
 * every inherited flow calculation and maps to the same AVGSample table alias.
 */
using ServiceStack.DataAnnotations;
using MongoDB.Bson.Serialization.Attributes;

namespace EMSDataLogger.Model
{
    [System.Runtime.Serialization.DataContractAttribute()]
    [Alias("AVGSample")]
    public class AVGSampleValdanor : AVGSample
    {
        [System.Runtime.Serialization.DataMemberAttribute(Name = "EDFRELAY_DayEnergy")]
        public float EDFRELAY_DayEnergy { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute(Name = "EDFRELAY_SoldEnergy")]
        public float EDFRELAY_SoldEnergy { get; set; }
    }
}
