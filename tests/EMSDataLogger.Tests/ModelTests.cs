/*
 * Check the sample models against hand-worked values. The tests cover which model the factory
 * picks for a firmware version and how logger field names land in model members under both JSON
 * and BSON. They also cover how one sample's power readings split into energy flows, and how
 * firmware revisions and summary Ids are read.
 */
using System;
using EMSDataLogger.Model;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using ServiceStack.Text;
using Xunit;

namespace EMSDataLogger.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// 1.5.8 has no model of its own and gets the 1.3.92 one, and an unparseable version falls
        /// back to AVGSample. Both factory methods must agree.
        /// </summary>
        [Theory]
        [InlineData("0.0.7", typeof(AVGSampleValdanor))]
        [InlineData("0.0.6", typeof(AVGSample))]
        [InlineData("1.3.5", typeof(AVGSample_1_3_5))]
        [InlineData("1.3.92", typeof(AVGSample_1_3_92))]
        [InlineData("1.5.8", typeof(AVGSample_1_3_92))]
        [InlineData("1.5.9", typeof(AVGSample_1_5_9))]
        [InlineData("not a version", typeof(AVGSample))]
        public void Factory_picks_the_model_of_a_firmware_version(string version, Type expected)
        {
            Assert.Equal(expected, AVGSampleFactory.Instance.AVGSampleType(version));
            Assert.Equal(expected, AVGSampleFactory.Instance.Get(version).GetType());
        }

        [Fact]
        public void Logger_records_land_in_the_model_members()
        {
            // Pac, EMS_Pac, EMS_SOC and EMS_VBAT land in PacPV, PacBatt, SOC and VBat, and the
            // Date string parses to DateTime. JSON and BSON must read them alike.
            var json = "{\"Date\":\"2026-05-01 10:00:00\",\"Phase\":2,\"W\":500,\"Pac\":1000,\"EMS_Pac\":-300,\"EMS_SOC\":60,\"EMS_VBAT\":52}";
            var fromJson = (AVGSample)JsonSerializer.DeserializeFromString(json, AVGSampleFactory.Instance.AVGSampleType("1.0.0"));
            var fromBson = BsonSerializer.Deserialize<AVGSample>(BsonDocument.Parse(json));
            foreach (var s in new[] { fromJson, fromBson })
            {
                Assert.Equal(new DateTime(2026, 5, 1, 10, 0, 0), s.DateTime);
                Assert.Equal(2, s.Phase);
                Assert.Equal(500, s.W);
                Assert.Equal(1000, s.PacPV);
                Assert.Equal(-300, s.PacBatt);
                Assert.Equal(60, s.SOC);
                Assert.Equal(52, s.VBat);
            }

            // Revision 1.3.5 reports charge and discharge separately; 400 discharge with 0 charge
            // reads back as PacBatt 400.
            var rev = (AVGSample)JsonSerializer.DeserializeFromString("{\"PacCharge\":0,\"PacDischarge\":400}",
                AVGSampleFactory.Instance.AVGSampleType("1.3.5"));
            Assert.Equal(400, rev.PacBatt);

            var valdanor = (AVGSampleValdanor)JsonSerializer.DeserializeFromString("{\"EDFRELAY_DayEnergy\":1.5,\"EDFRELAY_SoldEnergy\":0.5}",
                AVGSampleFactory.Instance.AVGSampleType("0.0.7"));
            Assert.Equal((1.5f, 0.5f), (valdanor.EDFRELAY_DayEnergy, valdanor.EDFRELAY_SoldEnergy));
        }

        [Theory]
        // importing and discharging; exporting and charging from PV; charging from the grid
        [InlineData(500, 1000, 300, 1800, 500, 1000, 300, 0, 0, 0, 72.22f)]
        [InlineData(-200, 1500, -300, 1000, 0, 1000, 0, 200, 300, 0, 100)]
        [InlineData(800, 0, -500, 300, 300, 0, 0, 0, 0, 500, 0)]
        public void Energy_flows_of_one_sample(int w, int pv, int batt, float consumption, float gridToConsumption,
            float pvToConsumption, float storageToConsumption, float pvToGrid, float pvToStorage, float gridToStorage, float ratio)
        {
            // Consumption is W + PV + battery, for example 500 + 1000 + 300 = 1800 W. The ratio is
            // the share not drawn from the grid: (1800 - 500) / 1800 = 72.22 %. Negative W is PV
            // sent to the grid, and negative battery power is charging.
            var s = new AVGSample { W = w, PacPV = pv, PacBatt = batt };
            Assert.Equal(consumption, s.Consumption);
            Assert.Equal(gridToConsumption, s.FromGridToConsumption);
            Assert.Equal(pvToConsumption, s.FromPVToConsumption);
            Assert.Equal(storageToConsumption, s.FromStorageToConsumption);
            Assert.Equal(pvToGrid, s.FromPVToGrid);
            Assert.Equal(pvToStorage, s.FromPVToStorage);
            Assert.Equal(gridToStorage, s.FromGridToStorage);
            Assert.Equal(ratio, s.SelfConsumptionRatio, 2);
        }

        [Fact]
        public void Firmware_revisions_apply_their_own_rules()
        {
            // PacBatt is discharge minus charge, so a charge of 300 reads -300. Assigning 200 sets
            // discharge to 200 and clears charge.
            var r135 = new AVGSample_1_3_5 { PacCharge = 300 };
            Assert.Equal(-300, r135.PacBatt);
            r135.PacBatt = 200;
            Assert.Equal((0, 200), (r135.PacCharge, r135.PacDischarge));

            // PV 1000 W: 700 to the battery, 300 to the loads; grid 800 W: 500 to the battery, 300 to the loads
            var r1392 = new AVGSample_1_3_92 { W = 800, PacPV = 1000, PacCharge = 1200, PacPVBatt = -500 };
            // Consumption is 800 + 1000 - 1200 charge = 600. The 1200 W charge splits into 500
            // from the grid, the size of PacPVBatt, and 700 from PV.
            Assert.Equal(600, r1392.Consumption);
            Assert.Equal(700, r1392.FromPVToStorage);
            Assert.Equal(500, r1392.FromGridToStorage);
            Assert.Equal(300, r1392.FromGridToConsumption);
            Assert.Equal(300, r1392.FromPVToConsumption);

            // Digital input 3 means off the public grid, so grid power counts as diesel; input 2
            // puts it on the public grid.
            var diesel = new AVGSample_1_5_9 { W = 400, WatDigitalInput = 3 };
            Assert.False(diesel.OnGrid);
            Assert.Equal((400f, 0f), (diesel.FromDieselGridToConsumption, diesel.FromPublicGridToConsumption));
            var publicGrid = new AVGSample_1_5_9 { W = 400, WatDigitalInput = 2 };
            Assert.True(publicGrid.OnGrid);
            Assert.Equal((0f, 400f), (publicGrid.FromDieselGridToConsumption, publicGrid.FromPublicGridToConsumption));
        }

        [Fact]
        public void Self_consumption_ratio_is_100_without_consumption_and_kept_within_0_to_100()
        {
            // The ratio is 100 with no consumption and is clamped to 0–100. With consumption 100,
            // grid 300 gives 0, and grid -50 gives 100 instead of 150.
            Assert.Equal(100, new SampleBase().SelfConsumptionRatio);
            Assert.Equal(0, new SampleBase { Consumption = 100, FromGridToConsumption = 300 }.SelfConsumptionRatio);
            Assert.Equal(100, new SampleBase { Consumption = 100, FromGridToConsumption = -50 }.SelfConsumptionRatio);
        }

        [Fact]
        public void Summary_Ids_set_date_board_and_phase()
        {
            // Daily Ids read yyyyMMdd/phase, and full Ids put the board first.
            var daily = new SampleBase { Id = "20260501/2" };
            Assert.Equal(("20260501", new DateTime(2026, 5, 1), 2), (daily.Date, daily.DateTime, daily.Phase));

            var full = new SampleBaseFullDTO { Id = "Board07/20260502/3" };
            Assert.Equal(("Board07", new DateTime(2026, 5, 2), 3), (full.Board, full.DateTime, full.Phase));

            Assert.Equal("Board01", new AVGSampleFullDTO { Id = "Board01/20260501/1" }.Board);
            // An interval Id such as 1_01 has no board part, so Board is null.
            Assert.Null(new AVGSampleFullDTO { Id = "1_01" }.Board);
        }
    }
}
