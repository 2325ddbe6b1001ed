/*
 * Reverses the base storage. PacCharge and PacDischarge become stored fields, and PacBatt is
 * derived from them, so every inherited flow formula reads the battery through these two values.
 * It also adds the WatDigitalInput field.
 */
using ServiceStack.DataAnnotations;
using System.Runtime.Serialization;

namespace EMSDataLogger.Model
{
    [System.Runtime.Serialization.DataContractAttribute(Name = "AVGSample")]
    [Alias("AVGSample")]
    public class AVGSample_1_3_5 : AVGSample
    {
        [DataMember(Name = "PacCharge")]
        [Alias("PacCharge")]
        public override int PacCharge
        {
            get;
            set;
        }
        [Alias("PacDischarge")]
        [DataMember(Name = "PacDischarge")]
        public override int PacDischarge
        {
            get;
            set;
        }

        [DataMember(Name = "EMS_Pac")]
        [Alias("EMS_Pac")]
        public override int PacBatt
        {
            get
            {
                // Example: charge 400 and discharge 0 give -400, which matches the base sign
                // convention.
                return PacDischarge - PacCharge;
            }
            set
            {
                // Both fields are cleared first so that only one is ever nonzero after a write. A
                // value of 0 leaves both at 0.
                PacCharge = PacDischarge = 0;
                if (value > 0)
                    PacDischarge = value;
                else
                    PacCharge = -value;
            }
        }
        [MongoDB.Bson.Serialization.Attributes.BsonElement("WatDigitalInput")]
        [System.Runtime.Serialization.DataMember(Name = "WatDigitalInput")]
        [Alias("WatDigitalInput")]
        public ushort WatDigitalInput { get; set; }
    }
}
