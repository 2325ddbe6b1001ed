using ServiceStack.DataAnnotations;
using System.Runtime.Serialization;

namespace EMSDataLogger.Model
{
    /// <summary>
    /// Character ^ seems to not be serialisable in service stack over MongoDB
    /// </summary>
    [Alias("AVGSample")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "AVGSample")]
    public class AVGSample_1_3_92 : AVGSample_1_3_5
    {
        /// <summary>
        /// Stored independently of PacBatt, so the PacPVBatt and PacBatt comparisons in the flow
        /// calculations can take different branches.
        /// </summary>
        [Alias("PacPVBatt")]
        [DataMember(Name = "PacPVBatt")]
        public override int PacPVBatt
        {
            get;
            set;
        }
    }
}
