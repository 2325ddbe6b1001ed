using ServiceStack.DataAnnotations;
using System;
using System.Linq;

namespace EMSDataLogger.Model
{
    /// <summary>
    /// Daily summary row. It shares the SampleDailySummary table with SampleBaseFullDTO.
    /// </summary>
    [Alias("SampleDailySummary")]
    public class SampleBase : ISampleBase, ISampleSelfConsumptionRatio
    {
        /// <summary>
        /// Zero-pads year, month and day to 4, 2 and 2 digits, the eight-character layout the Id
        /// setter parses back.
        /// </summary>
        public static readonly string DateTimeFormat = "{0:0000}{1:00}{2:00}";

        string _id;
        [PrimaryKey]
        public string Id
        {
            get
            {
                return _id;
            }
            // The id has the form "YYYYMMDD/phase". Only exactly two segments fill Date, DateTime
            // and Phase; otherwise they keep their earlier values. Null throws on Split.
            set
            {
                _id = value;
                var c = Id.Split('/');
                if (c.Count() == 2)
                {
                    var s = c[0];
                    // A first segment shorter than 8 characters, non-digit text or an impossible
                    // date throws here, after _id has already changed.
                    var year = int.Parse(s.Substring(0, 4));
                    var month = int.Parse(s.Substring(4, 2));
                    var day = int.Parse(s.Substring(6, 2));
                    Date = s;
                    DateTime = new DateTime(year, month, day);
                    // Parsed as a byte, so the phase must be between 0 and 255.
                    Phase = byte.Parse(c[1]);
                }
            }
        }


        /// <summary>
        /// Setting Date directly does not update DateTime.
        /// </summary>
        public string Date { get; set; }

        public int Phase { get; set; }

        [Ignore]
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Total Power consumption
        /// Phase L1 -> Consumption represent sum of L1, L2 and L3
        /// Phase L2 or L3 -> Consumption is not available
        /// </summary>
        public float Consumption { get; set; }

        public float FromGridToConsumption { get; set; }

        public float FromPublicGridToConsumption { get; set; }

        public float FromDieselGridToConsumption { get; set; }
        /// <summary>
        /// Power flow form AC-bus to Grid
        /// FromPVToGrid + FromStorageToGrid = Grid
        /// </summary>
        public float FromPVToGrid { get; set; }

        /// <summary>
        /// Power flow from PV array to AC-bus (PV inverter)
        /// </summary>
        public float PVGeneration { get; set; }
        /// <summary>
        /// Power flow from battery to AC-bus (Battery inverter)
        /// </summary>
        public float FromStorageToConsumption { get; set; }

        public float FromPVToStorage { get; set; }

        /// <summary>
        /// Power flow from PV array to AC loads. Serves as proxy for own consumption
        /// </summary>
        public float FromPVToConsumption { get; set; }
        /// <summary>
        /// Power flow from AC-bus or Grid to Battery.
        /// AcConsumption + FromGridToStorage = FromGrid
        /// </summary>
        public float FromGridToStorage { get; set; }

        [Ignore]
        public float TotalGridConsumption { get { return FromGridToConsumption + FromGridToStorage; } }

        [Ignore]
        public float TotalConsumption { get { return Consumption + FromGridToStorage; }}
                            
        /// <summary>
        /// Computed from the flows on each read.
        /// </summary>
        public float SelfConsumptionRatio { get { return this.CalculateSelfConsumptionRatio(); } }

        // SOC of Battery inverter
        [Alias("EMS_SOC")]
        public UInt16 SOC { get; set; }

        [Alias("EMS_VBAT")]
        public UInt16 VBat { get; set; }

        [Alias("PacRev")]
        public Int32 PacRev { get; set; }
    }
}
