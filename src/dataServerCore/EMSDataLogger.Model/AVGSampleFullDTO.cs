/*
 * Holds one averaged record with every flow as a plain settable value, mapped to the AVGSample
 * table alias. Nothing here is recomputed from raw readings except SelfConsumptionRatio. Setting
 * Id also fills Board.
 */
using ServiceStack.DataAnnotations;
using System.ComponentModel;
using System.Linq;
using System;

namespace EMSDataLogger.Model
{
    [Alias("AVGSample")]
    public class AVGSampleFullDTO : ISampleSelfConsumptionRatio
    {
        string _id;
        /// <summary>
        /// The setter calls Contains on the value, so null throws.
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                // Board is set only when Id has exactly three '/'-separated parts, and it takes
                // the first one. For example "boardA/x/1" gives "boardA". Any other Id leaves
                // Board unchanged from its earlier value.
                if (_id.Contains("/"))
                {
                    var c = _id.Split('/');
                    if (c.Count() == 3)
                    {
                        Board = c[0];
                    }
                }
            }
        }
        public string Board { get; private set; }

        public System.DateTime DateTime { get; set; }

        public int Phase { get; set; }

        public float FromPVToStorage { get; set; }

        public float FromPVToConsumption { get; set; }

        public float FromPVToGrid { get; set; }

        public float FromGridToConsumption { get; set; }

        public float FromPublicGridToConsumption { get; set; }

        public float FromDieselGridToConsumption { get; set; }

        public float FromStorageToConsumption { get; set; }

        public float FromGridToStorage { get; set; }

        public float PVGeneration { get; set; }

        public float Consumption { get; set; }

        public float TotalGridConsumption { get; set; }

        public float TotalConsumption { get; set; }

        /// <summary>
        /// Worked from the stored TotalConsumption and TotalGridConsumption, so those must be set
        /// for it to mean anything.
        /// </summary>
        public float SelfConsumptionRatio
        {
            get { return this.CalculateSelfConsumptionRatio(); }
        }
        public int PacRev { get; set; }


        public int PacCharge { get; set; }


        public int PacDischarge { get; set; }

        public int W { get; set; }

        public int PacPV { get; set; }

        public int PacPVBatt { get; set; }

        public UInt16 SOC { get; set; }


        public UInt16 VBat { get; set; }

        public UInt16 HWOutputs { get; set; }

        public UInt16 WatDigitalInput { get; set; }

        /// <summary>
        /// The attribute is only metadata and does not set the value: a new instance starts with
        /// false unless a serializer or mapper honours the default.
        /// </summary>
        [DefaultValue(true)]
        public bool OnGrid { get; set; }
    }
}
