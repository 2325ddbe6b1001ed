/*
 * Holds a daily summary row with flows as stored values, mapped to the SampleDailySummary alias.
 * Setting Id parses Board, DateTime and Phase out of it. TotalGridConsumption, TotalConsumption
 * and SelfConsumptionRatio are recomputed from the stored flows on each read.
 */
using ServiceStack.DataAnnotations;
using System;
using System.Linq;

namespace EMSDataLogger.Model
{
    [Alias("SampleDailySummary")]
    public class SampleBaseFullDTO : ISampleSelfConsumptionRatio
    {
        string _id;
        [PrimaryKey]
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                // Id is stored before any parsing, so it keeps the new value even if a later step
                // throws.
                _id = value;
                if (_id.Contains("/"))
                {
                    var c = Id.Split('/');
                    // Parsing runs only for exactly three parts: a board name, a part whose first
                    // eight characters are digits for year, month and day, and a phase that fits
                    // in a byte. A shorter date part, non-digits, an impossible date or a phase
                    // over 255 throws. If only the phase fails, Board and DateTime are already
                    // updated.
                    if (c.Count() == 3)
                    {
                        var s = c[1];
                        var year = int.Parse(s.Substring(0, 4));
                        var month = int.Parse(s.Substring(4, 2));
                        var day = int.Parse(s.Substring(6, 2));
                        Board = c[0];
                        DateTime = new DateTime(year, month, day);
                        Phase = byte.Parse(c[2]);
                    }
                }
            }
        }
        public string Board { get; set; }

        public int Phase { get; set; }

        public DateTime DateTime { get; set; }

        public float Consumption { get; set; }

        public float FromGridToConsumption { get; set; }

        public float FromPublicGridToConsumption { get; set; }

        public float FromDieselGridToConsumption { get; set; }

        public float FromPVToGrid { get; set; }

        public float PVGeneration { get; set; }
        public float FromStorageToConsumption { get; set; }

        public float FromPVToStorage { get; set; }

        public float FromPVToConsumption { get; set; }

        public float FromGridToStorage { get; set; }
        /// <summary>
        /// Both totals count battery charging from the grid, so SelfConsumptionRatio treats it as
        /// consumption drawn from the grid.
        /// </summary>
        public float TotalGridConsumption { get { return FromGridToConsumption + FromGridToStorage; } }
        public float TotalConsumption { get { return Consumption + FromGridToStorage; } }

        public float SelfConsumptionRatio { get { return this.CalculateSelfConsumptionRatio(); } }

        public UInt16 SOC { get; set; }

        public UInt16 VBat { get; set; }
    }
}
