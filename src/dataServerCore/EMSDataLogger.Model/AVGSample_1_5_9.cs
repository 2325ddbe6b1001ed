/*
 * Derives OnGrid from WatDigitalInput. An even value routes flows to the public-grid properties
 * and an odd value routes them to the diesel ones.
 */
using ServiceStack.DataAnnotations;

namespace EMSDataLogger.Model
{
    [System.Runtime.Serialization.DataContractAttribute(Name = "AVGSample")]
    [Alias("AVGSample")]
    public class AVGSample_1_5_9 : AVGSample_1_3_92
    {
        [Ignore]
        public override bool OnGrid
        {
            get { return (WatDigitalInput % 2) == 0; }
        }
    }
}
