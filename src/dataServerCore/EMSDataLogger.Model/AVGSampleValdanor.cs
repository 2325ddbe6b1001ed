using ServiceStack.DataAnnotations;
using MongoDB.Bson.Serialization.Attributes;

namespace EMSDataLogger.Model
{
    [System.Runtime.Serialization.DataContractAttribute()]
    [Alias("AVGSample")]
    public class AVGSampleValdanor : AVGSample
    {
        public float EDFRELAY_DayEnergy { get; set; }
        public float EDFRELAY_SoldEnergy { get; set; }
    }
}
