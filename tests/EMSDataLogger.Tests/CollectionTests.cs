/*
 * Run the sample collection helpers on small hand-built lists whose results can be traced by hand.
 * The helpers covered are per-phase integration into kWh, grouping by date, month and interval,
 * totals, and battery and time queries. Each assertion pins an arithmetic rule or a selection
 * rule, such as which sample supplies SOC and VBat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EMSDataLogger.Model;
using Xunit;

namespace EMSDataLogger.Tests
{
    public class CollectionTests
    {
        /// <summary>
        /// Every sample falls on one fixed day, with the given time appended to its Date string;
        /// omitted power, PV, battery, SOC and VBat stay 0.
        /// </summary>
        static AVGSample Sample(string time, int phase, int w, int pv = 0, int batt = 0, ushort soc = 0, ushort vbat = 0)
        {
            return new AVGSample { Date = "2026-05-01 " + time, Phase = phase, W = w, PacPV = pv, PacBatt = batt, SOC = soc, VBat = vbat };
        }

        [Fact]
        public void Integrate_sums_each_phase_power_times_hours_since_its_previous_sample_in_kWh()
        {
            // Phase 1 has samples at 10:00, 10:15 and 10:45, and phase 2 at 10:00 and 11:00, so
            // each later sample covers the hours since the one before it in its own phase.
            var samples = new List<AVGSample>
            {
                Sample("10:00:00", 1, 1000, soc: 50, vbat: 48),
                Sample("10:00:00", 2, 300),
                Sample("10:15:00", 1, 2000, soc: 55, vbat: 49),
                Sample("10:45:00", 1, 1000, pv: 1000, soc: 52, vbat: 47),
                Sample("11:00:00", 2, 600, soc: 70),
            };

            var result = SampleCollectionIntegrator.Integrate(samples);

            Assert.Equal(2, result.Count);
            var p1 = result.Single(r => r.Phase == 1);
            Assert.Equal("20260501/1", p1.Id);
            // The 10:00 sample has no predecessor and adds nothing. At 10:15, 2000 W over 0.25 h
            // adds 0.5 kWh. At 10:45, W 1000 plus PV 1000 = 2000 W over 0.5 h adds 1.0, for 1.5
            // kWh in all.
            Assert.Equal(2000 * 0.25f / 1000 + 2000 * 0.5f / 1000, p1.Consumption, 4);
            Assert.Equal(1000 * 0.5f / 1000, p1.PVGeneration, 4);
            Assert.Equal(2000 * 0.25f / 1000 + 1000 * 0.5f / 1000, p1.FromGridToConsumption, 4);
            Assert.Equal(0.5f, p1.FromPVToConsumption, 4);
            // SOC and VBat come from the last phase-1 sample and are not summed.
            Assert.Equal((52, 47), (p1.SOC, p1.VBat));
            var p2 = result.Single(r => r.Phase == 2);
            Assert.Equal("20260501/2", p2.Id);
            // Phase 2 counts only 600 W over the one hour since 10:00, giving 0.6 kWh.
            Assert.Equal(0.6f, p2.Consumption, 4);
            Assert.Equal(70, p2.SOC);
        }

        [Fact]
        public void GroupByDate_sums_phases_and_takes_battery_from_the_lowest_phase()
        {
            var days = new List<ISampleBase>
            {
                new SampleBase { Id = "20260501/3", Consumption = 1, PVGeneration = 2, SOC = 30, VBat = 51 },
                new SampleBase { Id = "20260501/2", Consumption = 4, PVGeneration = 8, SOC = 20, VBat = 50 },
                new SampleBase { Id = "20260502/2", Consumption = 16, PVGeneration = 32, SOC = 40, VBat = 52 },
            };
            // Phases 3 and 2 of the same day collapse into one day with Phase 123. Consumption 1+4
            // and PV 2+8 are summed, while SOC and VBat come from phase 2, the lowest phase
            // present.
            var byDay = days.GroupByDate().OrderBy(d => d.DateTime).ToList();
            Assert.Equal(2, byDay.Count);
            Assert.Equal((new DateTime(2026, 5, 1), 123, 5f, 10f), (byDay[0].DateTime, byDay[0].Phase, byDay[0].Consumption, byDay[0].PVGeneration));
            Assert.Equal((20, 50), (byDay[0].SOC, byDay[0].VBat));
            Assert.Equal((16f, 40), (byDay[1].Consumption, byDay[1].SOC));

            var samples = new List<AVGSample>
            {
                Sample("10:00:00", 3, 100, pv: 10, batt: 1, soc: 30, vbat: 51),
                Sample("10:00:00", 2, 200, pv: 20, batt: 2, soc: 20, vbat: 50),
                Sample("10:15:00", 3, 100, soc: 30, vbat: 51),
            };
            var byDate = samples.GroupByDate().First();
            Assert.Equal(("2026-05-01 10:00:00", 123), (byDate.Date, byDate.Phase));
            Assert.Equal((300, 30, 3), (byDate.W, byDate.PacPV, byDate.PacBatt));
            Assert.Equal((20, 50), (byDate.SOC, byDate.VBat));
            // At 10:00, phases 3 and 2 sum to W 300, PV 30 and battery 3. The 10:15 group has only
            // phase 3, so its SOC and VBat stay 0 although that sample carries 30 and 51.
            var withoutLowestPhase = samples.GroupByDate().Last();
            Assert.Equal((100, 0, 0), (withoutLowestPhase.W, withoutLowestPhase.SOC, withoutLowestPhase.VBat));
        }

        [Fact]
        public void GroupByMonth_sums_each_month_and_takes_battery_from_the_latest_sample()
        {
            var days = new List<ISampleBase>
            {
                new SampleBase { Id = "20260515/1", Consumption = 1, SOC = 10, VBat = 40 },
                new SampleBase { Id = "20260503/1", Consumption = 2, SOC = 20, VBat = 41 },
                new SampleBase { Id = "20260602/1", Consumption = 4, SOC = 30, VBat = 42 },
            };
            // May sums 1+2 = 3 and is dated by its earliest day, the 3rd. The SOC 30 and VBat 42
            // of the latest day overall are set on every month, not only June.
            var months = days.GroupByMonth().OrderBy(m => m.DateTime).ToList();
            Assert.Equal(2, months.Count);
            Assert.Equal((new DateTime(2026, 5, 3), 3f), (months[0].DateTime, months[0].Consumption));
            Assert.Equal((new DateTime(2026, 6, 2), 4f), (months[1].DateTime, months[1].Consumption));
            Assert.All(months, m => Assert.Equal((30, 42), (m.SOC, m.VBat)));
        }

        [Fact]
        public void GroupByInterval_sums_each_interval_phase_and_board()
        {
            var at = new DateTime(2026, 5, 1, 10, 0, 0);
            var samples = new List<AVGSampleFullDTO>
            {
                new AVGSampleFullDTO { Id = "Board01/a/1", DateTime = at.AddMinutes(5), Phase = 1, W = 100, Consumption = 1 },
                new AVGSampleFullDTO { Id = "Board01/b/1", DateTime = at.AddMinutes(10), Phase = 1, W = 200, Consumption = 2 },
                new AVGSampleFullDTO { Id = "Board01/c/1", DateTime = at.AddMinutes(20), Phase = 1, W = 400, Consumption = 4 },
                new AVGSampleFullDTO { Id = "Board02/a/1", DateTime = at.AddMinutes(5), Phase = 1, W = 800, Consumption = 8 },
            };
            // With 15-minute intervals, Board01's 10:05 and 10:10 samples merge into W 300 and
            // consumption 3, dated 10:10. Its 10:20 sample stands alone, and Board02 forms a third
            // group; the Ids are 1_01 and 1_02.
            var groups = samples.GroupByInterval(15);
            Assert.Equal(3, groups.Count);
            var first = groups.Single(g => g.W == 300);
            Assert.Equal(("1_01", at.AddMinutes(10), 1, 3f), (first.Id, first.DateTime, first.Phase, first.Consumption));
            Assert.Equal("1_02", groups.Single(g => g.W == 800).Id);

            // 10:07 rounds up to the 10:15 interval end, and each index step adds one interval, so
            // index 3 gives 11:00.
            Assert.Equal(at.AddMinutes(15), at.AddMinutes(7).DateForGroup(0, 15));
            Assert.Equal(at.AddHours(1), at.AddMinutes(7).DateForGroup(3, 15));
        }

        [Fact]
        public void CalculateTotal_sums_all_samples_or_one_phase()
        {
            var days = new List<SampleBase>
            {
                new SampleBase { Phase = 1, Consumption = 1, FromGridToStorage = 2 },
                new SampleBase { Phase = 2, Consumption = 4, FromGridToStorage = 8 },
                new SampleBase { Phase = 1, Consumption = 16, FromGridToStorage = 32 },
            };
            // Across all phases the totals are 1+4+16 = 21 and 2+8+32 = 42; phase 1 alone gives 17
            // and 34. An absent phase or a null list yields null, not zeros.
            Assert.Equal((21f, 42f), (days.CalculateTotal().Consumption, days.CalculateTotal().FromGridToStorage));
            Assert.Equal((17f, 34f), (days.CalculateTotal(1).Consumption, days.CalculateTotal(1).FromGridToStorage));
            Assert.Null(days.CalculateTotal(3));
            Assert.Null(((List<SampleBase>)null).CalculateTotal());
        }

        [Fact]
        public void Battery_and_collection_queries()
        {
            var samples = new List<AVGSample>
            {
                Sample("10:00:00", 1, 0, soc: 50, vbat: 48),
                Sample("10:00:00", 2, 0, soc: 0, vbat: 53),
                Sample("11:00:00", 1, 0, soc: 45, vbat: 46),
                Sample("10:30:00", 2, 0, soc: 0, vbat: 50),
            };
            Assert.Equal(new[] { 1, 2 }, samples.AvailablePhases());
            // The VBat extremes span both phases. Phase 1 SOC falls from 50 to 45, a delta of -5.
            Assert.Equal((53, 46), (samples.MaxVBat(), samples.MinVBat()));
            Assert.Equal(-5, samples.GetPhaseData(1).DeltaSOC());
            Assert.Equal(2, samples.GetPhaseData(2).Count());
            Assert.Equal(new DateTime(2026, 5, 1, 10, 0, 0), samples.MinDateTime());
            Assert.Equal(new DateTime(2026, 5, 1, 11, 0, 0), samples.MaxDateTime());
            // Phase 2 records are listed out of time order, and its latest time is still 10:30,
            // earlier than the overall 11:00.
            Assert.Equal(new DateTime(2026, 5, 1, 10, 30, 0), samples.MaxDateTime(2));

            Assert.True(samples.IsBatteryDataAvailable());
            Assert.False(((List<AVGSample>)null).IsBatteryDataAvailable());
            Assert.False(new List<AVGSample>().IsBatteryDataAvailable());
            // Battery data counts as present here although phase 2 reports SOC 0. Null, empty, and
            // a list without battery power, SOC or VBat all give false.
            Assert.False(new List<AVGSample> { Sample("10:00:00", 1, 500, pv: 100) }.IsBatteryDataAvailable());
        }
    }
}
