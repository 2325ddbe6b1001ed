/*
 * Extension methods filter, merge and total energy samples, and SampleCollectionIntegrator turns
 * average-power samples into daily energy per phase. GetPhaseData narrows a collection to one
 * phase before CalculateTotal sums it. AvailablePhases and MaxDateTime drive the per-phase loop in
 * Integrate. The grouping methods merge phases or months into new SampleBase or AVGSample records.
 * Most of these methods use Min, Max, First or Last, which throw on an empty sequence, so callers
 * must pass non-empty data unless a method checks for empty itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using ServiceStack;
using ServiceStack.Text;

using EMSDataLogger.Functions;

namespace EMSDataLogger.Model
{
    public static class SampleCollectionExtensions
    {
        /// <summary>
        /// Truncates to the start of the hour and then adds whole intervals, so the result is the
        /// end of the group. For example, 14:37 with group 2 and interval 15 gives 14:00 plus 45
        /// minutes, which is 14:45, and group 0 gives 14:15.
        /// </summary>
        public static DateTime DateForGroup(this DateTime date, int groupNumber, int intervalInMinutes)
        {
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0).AddMinutes((groupNumber + 1) * intervalInMinutes);
        }

        /// <summary>
        /// The result is lazy, so the source is read again each time the result is enumerated.
        /// </summary>
        public static IEnumerable<int> AvailablePhases(this IEnumerable<ISampleBase> samples)
        {
            return samples.Select(d => d.Phase).Distinct();
        }

        /// <summary>
        /// VBat is widened to int, so this uses the non-nullable Max overload, which throws
        /// InvalidOperationException on an empty sequence.
        /// </summary>
        public static int MaxVBat(this IEnumerable<ISampleBase> samples)
        {
            return samples.Max(s => s.VBat);
        }

        public static int MinVBat(this IEnumerable<ISampleBase> samples)
        {
            return samples.Min(s => s.VBat);
        }

        /// <summary>
        /// Null or empty input returns false. Otherwise a single sample with any non-zero SOC, VBat
        /// or storage flow is enough to return true.
        /// </summary>
        public static bool IsBatteryDataAvailable(this IEnumerable<ISampleBase> samples)
        {
            if (samples == null || samples.Count() == 0)
                return false;

            return samples.Where(s => (s.SOC != 0 || s.VBat != 0 || s.FromPVToStorage != 0 || s.FromStorageToConsumption != 0)).Count() > 0;
        }

        /// <summary>
        /// The battery reference phase is the lowest phase in the whole input, computed eagerly, so
        /// empty input throws here. Samples are merged across phases by exact timestamp, the flow
        /// fields are summed, and VBat and SOC come from the reference phase's sample in each
        /// group, or 0 if that timestamp has none. Phase is set to the fixed value 123 for every
        /// merged record.
        /// </summary>
        public static IEnumerable<SampleBase> GroupByDate(this IEnumerable<ISampleBase> samples)
        {
            int phase = samples.Min(s => s.Phase);
            return from d in samples
                   group d by d.DateTime into gs
                   select new SampleBase
                   {
                       DateTime = gs.Key,
                       Phase = 123,
                       FromPVToStorage = gs.Sum(s => s.FromPVToStorage),
                       FromPVToConsumption = gs.Sum(s => s.FromPVToConsumption),
                       FromPVToGrid = gs.Sum(s => s.FromPVToGrid),
                       FromGridToConsumption = gs.Sum(s => s.FromGridToConsumption),
                       FromPublicGridToConsumption = gs.Sum(s => s.FromPublicGridToConsumption),
                       FromDieselGridToConsumption = gs.Sum(s => s.FromDieselGridToConsumption),
                       FromStorageToConsumption = gs.Sum(s => s.FromStorageToConsumption),
                       FromGridToStorage = gs.Sum(s => s.FromGridToStorage),
                       PVGeneration = gs.Sum(s => s.PVGeneration),
                       Consumption = gs.Sum(s => s.Consumption),
                       VBat = gs.Any(x => x.Phase == phase) ? gs.First(s => s.Phase == phase).VBat : (UInt16)0,
                       SOC = gs.Any(x => x.Phase == phase) ? gs.First(s => s.Phase == phase).SOC : (UInt16)0,
                       PacRev = gs.Sum(s => s.PacRev)
                   };
        }
        /// <summary>
        /// Uses the same merging rule as the ISampleBase overload, but groups on Date and sums only
        /// W, PacPV and PacBatt.
        /// </summary>
        public static IEnumerable<AVGSample> GroupByDate(this IEnumerable<AVGSample> samples)
        {
            int phase = samples.Min(s => s.Phase);
            
            return from d in samples
                   group d by d.Date into gs
                   select new AVGSample
                   {
                       Date = gs.Key,
                       Phase = 123,
                       W = gs.Sum(s => s.W),
                       PacPV = gs.Sum(s => s.PacPV),
                       PacBatt = gs.Sum(s => s.PacBatt),
                       VBat = gs.Any(x => x.Phase == phase) ? gs.First(s => s.Phase == phase).VBat : (UInt16)0,
                       SOC = gs.Any(x => x.Phase == phase) ? gs.First(s => s.Phase == phase).SOC : (UInt16)0
                   };
        }

        /// <summary>
        /// The key is a four-digit year followed by a two-digit month, so each calendar month
        /// becomes one group. Each group's DateTime is its earliest sample. VBat and SOC come from
        /// the single latest sample in the whole input, so every month gets the same battery
        /// values. Phase and PacRev keep their defaults.
        /// </summary>
        public static IEnumerable<SampleBase> GroupByMonth(this IEnumerable<ISampleBase> samples)
        {
            DateTime maxDate = MaxDateTime(samples);
            // When several phases share the latest timestamp, First takes whichever comes first in
            // enumeration order.
            ISampleBase lastSample = samples.First(s => s.DateTime == maxDate);
            return from d in samples
                   group d by d.DateTime.Year.ToString("0000") + d.DateTime.Month.ToString("00") into gs
                   select new SampleBase
                   {
                       DateTime = gs.Min(s => s.DateTime),
                       FromPVToStorage = gs.Sum(s => s.FromPVToStorage),
                       FromPVToConsumption = gs.Sum(s => s.FromPVToConsumption),
                       FromPVToGrid = gs.Sum(s => s.FromPVToGrid),
                       FromGridToConsumption = gs.Sum(s => s.FromGridToConsumption),
                       FromPublicGridToConsumption = gs.Sum(s => s.FromPublicGridToConsumption),
                       FromDieselGridToConsumption = gs.Sum(s => s.FromDieselGridToConsumption),
                       FromStorageToConsumption = gs.Sum(s => s.FromStorageToConsumption),
                       FromGridToStorage = gs.Sum(s => s.FromGridToStorage),
                       PVGeneration = gs.Sum(s => s.PVGeneration),
                       Consumption = gs.Sum(s => s.Consumption),
                       VBat = lastSample.VBat,
                       SOC = lastSample.SOC
                   };
        }

        /// <summary>
        /// The bucket is the minute of the hour divided by the interval with integer division, so
        /// minute 37 with a 15-minute interval lands in bucket 2. An interval of 0 throws
        /// DivideByZeroException. Sorting by Id first fixes the output order, because GroupBy
        /// yields groups in the order their first element appears.
        /// </summary>
        public static List<T> GroupByInterval<T>(this List<T> samples, int intervalMinutes)
            where T : AVGSampleFullDTO, new()
        {
            return samples
                .OrderBy(x => x.Id)
                .GroupBy(x => new { Interval = x.DateTime.Minute / intervalMinutes, x.Phase, x.Board })
                .Select(gs =>
                {
                    // The Id combines the phase and the board name with BoardSample.Prefix
                    // removed. DateTime is the latest sample in the bucket. Fields not assigned
                    // here, such as SOC and VBat, keep their defaults from new T.
                    return new T
                    {
                        Id = gs.Key.Phase + "_" + gs.Key.Board.Replace(BoardSample.Prefix, string.Empty),
                        DateTime = gs.Max(x => x.DateTime),
                        Phase = gs.Key.Phase,
                        PacPV = gs.Sum(x => x.PacPV),
                        W = gs.Sum(x => x.W),
                        PacCharge = gs.Sum(x => x.PacCharge),
                        PacDischarge = gs.Sum(x => x.PacDischarge),
                        PacRev = gs.Sum(x => x.PacRev),
                        PacPVBatt = gs.Sum(x => x.PacPVBatt),
                        FromPVToStorage = gs.Sum(x => x.FromPVToStorage),
                        FromPVToConsumption = gs.Sum(x => x.FromPVToConsumption),
                        FromPVToGrid = gs.Sum(x => x.FromPVToGrid),
                        FromGridToConsumption = gs.Sum(x => x.FromGridToConsumption),
                        FromDieselGridToConsumption = gs.Sum(x => x.FromDieselGridToConsumption),
                        FromStorageToConsumption = gs.Sum(x => x.FromStorageToConsumption),
                        FromGridToStorage = gs.Sum(x => x.FromGridToStorage),
                        PVGeneration = gs.Sum(x => x.PVGeneration),
                        Consumption = gs.Sum(x => x.Consumption),
                        TotalGridConsumption = gs.Sum(x => x.TotalGridConsumption),
                        TotalConsumption = gs.Sum(x => x.TotalConsumption),
                    };
                })
                .ToList();
        }
        
        /// <summary>
        /// Null or empty input returns null rather than a zero record. Each Sum enumerates the
        /// source again, so a lazy query runs once per field. DateTime, Phase, SOC, VBat and PacRev
        /// are left at their defaults.
        /// </summary>
        public static SampleBase CalculateTotal<T>(this IEnumerable<T> samples) 
            where T : SampleBase
        {
            if (samples == null || samples.Count() == 0)
                return null;

            return new SampleBase
            {
                Consumption = samples.Sum(s => s.Consumption),
                FromGridToConsumption = samples.Sum(s => s.FromGridToConsumption),
                FromPublicGridToConsumption = samples.Sum(s => s.FromPublicGridToConsumption),
                FromDieselGridToConsumption = samples.Sum(s => s.FromDieselGridToConsumption),
                FromPVToGrid = samples.Sum(s => s.FromPVToGrid),
                PVGeneration = samples.Sum(s => s.PVGeneration),
                FromStorageToConsumption = samples.Sum(s => s.FromStorageToConsumption),
                FromPVToStorage = samples.Sum(s => s.FromPVToStorage),
                FromPVToConsumption = samples.Sum(s => s.FromPVToConsumption),
                FromGridToStorage = samples.Sum(s => s.FromGridToStorage)
            };
        }

        public static SampleBase CalculateTotal(this IEnumerable<SampleBase> samples, int phase)
        {
            // The Cast cannot fail, because GetPhaseData returns the same SampleBase instances it
            // is given. A phase with no samples gives an empty sequence, so the result is null.
            var filteredSamples = samples.GetPhaseData(phase).Cast<SampleBase>();
            return filteredSamples.CalculateTotal();
        }

        public static int DeltaSOC(this IEnumerable<AVGSample> samples)
        {
            // Uses enumeration order, not time order. The UInt16 values are promoted to int, so a
            // drop gives a negative result: SOC 60 then 45 gives -15. Empty input throws.
            return samples.Last().SOC - samples.First().SOC;
        }

        public static IEnumerable<ISampleBase> GetPhaseData(this IEnumerable<ISampleBase> samples, int phase)
        {
            return samples.Where(s => s.Phase == phase);
        }

        public static IEnumerable<AVGSample> GetPhaseData(this IEnumerable<AVGSample> samples, int phase)
        {
            return samples.Where(s => s.Phase == phase);
        }

        public static DateTime MinDateTime(this IEnumerable<ISampleBase> samples)
        {
            return samples.Min(s => s.DateTime);
        }

        public static DateTime MaxDateTime(this IEnumerable<ISampleBase> samples)
        {
            return samples.Max(s => s.DateTime);
        }

        /// <summary>
        /// Throws InvalidOperationException when no sample has the given phase.
        /// </summary>
        public static DateTime MaxDateTime(this IEnumerable<ISampleBase> samples, int phase)
        {
            return samples.Where(s => s.Phase == phase).Max(s => s.DateTime);
        }
    }

    public static class SampleCollectionIntegrator
    {
        /// <summary>
        /// Energy is computed with a rectangle rule: each sample's average power is multiplied by
        /// the hours since the previous sample of the same phase. For example, samples at 10:00
        /// with 500 W and 10:15 with 800 W give 800 × 0.25 = 200 Wh, which becomes 0.2 kWh after
        /// the final division. Samples must be in ascending time order within a phase, because a
        /// backward step gives a negative span and subtracts energy.
        /// </summary>
        public static List<SampleBase> Integrate(IEnumerable<AVGSample> samples)
        {
            List<SampleBase> list = new List<SampleBase>();
            // Integrate samples for each phase
            IEnumerable<int> phases = samples.AvailablePhases();
            foreach (var phase in phases)
            {
                // The date part of the Id comes from the first sample of the whole input, not of
                // this phase, so all phases share the same day prefix.
                DateTime firstDate = samples.First().DateTime;
                string dateID = SampleBase.DateTimeFormat.FormatWith(firstDate.Year, firstDate.Month, firstDate.Day);
                // The latest sample of this phase supplies the SOC and VBat of the result.
                AVGSample lastSample = samples.First(s => s.DateTime == samples.MaxDateTime(phase) && s.Phase == phase);

                IEnumerable<AVGSample> phaseSamples = samples.GetPhaseData(phase);
                // Starting from the phase's own first timestamp makes the first span zero, so the
                // first sample adds no energy.
                DateTime lastDate = phaseSamples.First().DateTime;
                SampleBase sample = new SampleBase
                {
                    Id = "{0}/{1}".FormatWith(dateID, phase),
                    SOC = lastSample.SOC,
                    VBat = lastSample.VBat,
                    Phase = phase
                };

                // Each field is cast back to float after the double multiplication, and the
                // accumulated sum stays in Wh until every phase is done.
                foreach (var sampleData in phaseSamples)
                {
                    // calculate time in hours elapsed between current sample and previous one
                    TimeSpan ts = sampleData.DateTime - lastDate;
                    // multiply by average power (W) to get Energy (Wh)
                    sample.Consumption += (float)(sampleData.Consumption * ts.TotalHours);
                    sample.PVGeneration += (float)(sampleData.PVGeneration * ts.TotalHours);
                    sample.FromGridToConsumption += (float)(sampleData.FromGridToConsumption * ts.TotalHours);
                    sample.FromPVToGrid += (float)(sampleData.FromPVToGrid * ts.TotalHours);
                    sample.FromStorageToConsumption += (float)(sampleData.FromStorageToConsumption * ts.TotalHours);
                    sample.FromPVToStorage += (float)(sampleData.FromPVToStorage * ts.TotalHours);
                    sample.FromPVToConsumption += (float)(sampleData.FromPVToConsumption * ts.TotalHours);
                    sample.FromGridToStorage += (float)(sampleData.FromGridToStorage * ts.TotalHours);
                    sample.FromPublicGridToConsumption += (float)(sampleData.FromPublicGridToConsumption * ts.TotalHours);
                    sample.FromDieselGridToConsumption += (float)(sampleData.FromDieselGridToConsumption * ts.TotalHours);

                    // Moving lastDate only after the accumulation means the next sample is
                    // weighted by the gap that ends at its own timestamp.
                    lastDate = sampleData.DateTime;
                }

                // Add integrated sample to output list
                list.Add(sample);
            }

            // convert Wh to KWh
            list.ForEach(s =>
            {
                // The division runs once over the finished list, after every phase has been summed
                // in Wh.
                s.Consumption = s.Consumption / 1000;
                s.PVGeneration = s.PVGeneration / 1000;
                s.FromGridToConsumption = s.FromGridToConsumption / 1000;
                s.FromPVToGrid = s.FromPVToGrid / 1000;
                s.FromStorageToConsumption = s.FromStorageToConsumption / 1000;
                s.FromPVToStorage = s.FromPVToStorage / 1000;
                s.FromPVToConsumption = s.FromPVToConsumption / 1000;
                s.FromGridToStorage = s.FromGridToStorage / 1000;
                s.FromPublicGridToConsumption = s.FromPublicGridToConsumption / 1000;
                s.FromDieselGridToConsumption = s.FromDieselGridToConsumption / 1000;
            });

            return list;
        }
    }

    /// <summary>
    /// Id and PacRev are the only settable members. The grouping and total methods rebuild new
    /// records rather than changing the samples they read.
    /// </summary>
    public interface ISampleBase : ISampleSelfConsumptionRatio
    {
        string Id { get; set; }

        DateTime DateTime { get; }

        int Phase { get; }

        float FromPVToStorage { get; }
        float FromPVToConsumption { get; }
        float FromPVToGrid { get; }

        float FromGridToConsumption { get; }
        float FromPublicGridToConsumption { get; }
        float FromDieselGridToConsumption { get; }
        float FromStorageToConsumption { get; }

        float FromGridToStorage { get; }

        float PVGeneration { get; }

        float Consumption { get; }

        float SelfConsumptionRatio { get; }

        int PacRev { get; set; }

        UInt16 SOC { get; }

        UInt16 VBat { get; }
    }

    /// <summary>
    /// The two totals that feed the self-consumption ratio are kept in a separate interface, so
    /// AVGSampleFullDTO-based grouping can sum them directly.
    /// </summary>
    public interface ISampleSelfConsumptionRatio
    {
        float TotalConsumption { get; }

        float TotalGridConsumption { get; }
    }

    /// <summary>
    /// Each member has an explicit number, so reordering members does not change their values.
    /// </summary>
    public enum SampleColumns
    {
        Phase = 0,
        PacPV = 1,
        W = 2,
        PacBatt = 3,
        SOC = 4,
        VBat = 5,
        HWOutputs = 6,
        ID = 7,
        DateTime = 8,

        FromPVToStorage = 9,
        FromGridToStorage = 10,
        FromPVToConsumption = 11,
        FromPVToGrid = 12,
        FromGridToConsumption = 13,

        FromStorageToConsumption = 14,

        FromDieselGridToConsumption = 15,
        FromPublicGridToConsumption = 16,

        PVGeneration = 17,
        Consumption = 18,
        SelfConsumptionRatio = 19,

        PacRev = 20,
        WDiesel = 21,
        OnGrid = 22,
    }
}
