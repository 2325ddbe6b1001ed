/*
 * Maps one averaged measurement record under the same field names for ServiceStack, MongoDB and
 * DataContract serialisation, and splits three signed readings into power flows between PV,
 * battery, grid and load. W is the grid reading and goes negative on export. PacBatt is positive
 * while the battery discharges and negative while it charges. The flow properties build on one
 * another: FromGridToConsumption uses FromGridToStorage, which uses FromPVToStorage, and
 * FromPVToConsumption subtracts both from Consumption. Every flow is clamped at zero. The battery
 * members and OnGrid are virtual so that version subclasses can store them differently without
 * changing the formulas.
 */
using ServiceStack.DataAnnotations;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace EMSDataLogger.Model
{
    [System.Runtime.Serialization.DataContractAttribute(Name = "AVGSample")]
    public class AVGSample : ISampleBase, ISampleSelfConsumptionRatio
    {
        [Alias("ID")]
        public string Id { get; set; }

        [BsonElement("Date")]
        [System.Runtime.Serialization.DataMemberAttribute(Name = "Date")]
        public string Date { get; set; }

        [BsonElement("Phase")]
        [System.Runtime.Serialization.DataMemberAttribute(Name = "Phase")]
        public int Phase { get; set; }

        /// <summary>
        /// Power consumption W
        /// </summary>
        [Alias("W")]
        [System.Runtime.Serialization.DataMemberAttribute(Name = "W")]
        [BsonElement("W")]
        public int W { get; set; }
        /// <summary>
        /// Power production P
        /// </summary>
        [Alias("Pac")]
        [System.Runtime.Serialization.DataMemberAttribute(Name = "Pac")]
        [BsonElement("Pac")]
        public virtual int PacPV { get; set; }

        /// <summary>
        /// Power batterie >0 for decharge and <0 for charge
        /// </summary>
        [Alias("EMS_Pac")]
        [System.Runtime.Serialization.DataMemberAttribute(Name = "EMS_Pac")]
        [BsonElement("EMS_Pac")]
        public virtual int PacBatt { get; set; }

        /// <summary>
        /// Charging power as a positive value, read from the negative side of PacBatt: PacBatt -300
        /// gives 300 here and 0 for PacDischarge. The setter overwrites PacBatt, so any discharge
        /// value is lost.
        /// </summary>
        [Ignore]
        public virtual int PacCharge
        {
            get
            {
                if (PacBatt >= 0) return 0;
                else return Math.Abs(PacBatt);
            }
            set
            {
                PacBatt = -value;
            }
        }

        /// <summary>
        /// Discharging power, read from the positive side of PacBatt. The setter writes its value
        /// straight into PacBatt.
        /// </summary>
        [Ignore]
        public virtual int PacDischarge
        {
            get
            {
                if (PacBatt <= 0) return 0;
                else return PacBatt;
            }
            set
            {
                PacBatt = value;
            }
        }

        /// <summary>
        /// In this class it reads and writes PacBatt itself, so the branches in FromPVToStorage and
        /// FromGridToStorage that compare PacPVBatt with PacBatt see the same number. Subclasses
        /// may store it separately.
        /// </summary>
        [Ignore]
        public virtual int PacPVBatt
        {
            get
            {
                return PacBatt;
            }
            set
            {
                PacBatt = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "PacRev")]
        [Alias("PacRev")]
        [BsonElement("PacRev")]
        public Int32 PacRev { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "EMS_SOC")]
        [BsonElement("EMS_SOC")]
        [Alias("EMS_SOC")]
        public UInt16 SOC { get; set; }

        [BsonElement("EMS_VBAT")]
        [System.Runtime.Serialization.DataMemberAttribute(Name = "EMS_VBAT")]
        [Alias("EMS_VBAT")]
        public UInt16 VBat { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "HWOutputs")]
        [BsonElement("HWOutputs")]
        [Alias("HWOutputs")]
        public UInt16 HWOutputs { get; set; }


        /// <summary>
        /// Parsed from Date with the current culture on every read, so a Date that cannot be parsed
        /// throws here and not on load.
        /// </summary>
        [Ignore]
        public DateTime DateTime { get { return Convert.ToDateTime(Date); } }

        // Power from PV to stotage ≥ 0
        [Ignore]
        public virtual float FromPVToStorage
        {
            // Worked case: W 300 and PacBatt -500 (so PacPVBatt -500) reach the fourth branch,
            // since 300 <= 500, giving 500 - 300 = 200 from PV. FromGridToStorage then gives the
            // other 300. While exporting (W <= 0), all charging is counted as coming from PV.
            get
            {
                var ret = 0f;
                if (W <= 0)
                    ret = -PacBatt;
                //Nothing from PV to battery
                else if (PacBatt >= 0)
                    ret = 0f;
                //If the battery is not taking or giving to the global
                else if (PacPVBatt >= 0)
                    ret = -PacBatt;
                //More power given from PV than the load W
                //PacPVBatt < 0 because of the above IFs
                else if (W <= Math.Abs(PacPVBatt))
                    ret = -PacBatt - W;
                else
                    ret = PacPVBatt - PacBatt;

                //Sunny Island rounds generation to 10W which create many negative values
                return ret < 0 ? 0f : ret;
            }
        }
        //Which power is given by battery ≥ 0
        [Ignore]
        public virtual float FromStorageToConsumption
        {
            // Only discharge feeds the load; while charging this is 0.
            get
            {
                return PacBatt < 0 ? 0f : PacBatt;
            }
        }
        // Power from grid to storage ≥ 0
        [Ignore]
        public virtual float FromGridToStorage
        {
            get
            {
                // When W <= |PacPVBatt|, the whole grid import is counted as going into the
                // battery. Otherwise the grid supplies whatever charge PV did not. Example: W 800
                // and PacBatt -500 give FromPVToStorage 0, so all 500 comes from the grid here.
                var ret = 0f;
                if (W <= 0)
                    ret = 0f;
                else if (PacPVBatt >= 0)
                    ret = 0f;
                else if (W <= Math.Abs(PacPVBatt))
                    ret = W;
                else

                    ret = -PacBatt - FromPVToStorage;
                return ret < 0 ? 0f : ret;
            }
        }

        /// <summary>
        /// Never negative
        /// </summary>
        [Ignore]
        public virtual float FromPVToConsumption
        {
            get
            {
                // The remainder after grid and battery shares. It depends on FromGridToStorage
                // through FromGridToConsumption, so changing either formula shifts this one too.
                float ret = Consumption - FromGridToConsumption - FromStorageToConsumption;
                return ret < 0 ? 0f : ret;
            }
        }

        /// <summary>
        /// Never negative
        /// </summary>
        [Ignore]
        public virtual float FromGridToConsumption
        {
            get
            {
                float ret = 0f;
                // Grid import minus the part counted as charging. With W 300 and FromGridToStorage
                // 300, the load gets 0 from the grid.
                if (W > 0)
                {
                    //Take care, the PV can be less than W even the inverter is on solar give priority
                    // and also battery charging can have priority by giving different values
                    //in PacPVBatt and PacBatt
                    ret = W - FromGridToStorage;
                }
                else
                    ret = 0f;
                return ret < 0 ? 0f : ret;
            }
        }

        /// <summary>
        /// Never negative
        /// </summary>
        [Ignore]
        public virtual float FromPVToGrid
        {
            get
            {
                return W < 0 ? -W : 0f;
            }
        }

        /// <summary>
        /// Never negative
        /// </summary>
        [Ignore]
        public virtual float Consumption
        {
            get
            {
                // Load balance. Example: PV 1000, PacBatt 200 and W -300 give 900, which splits
                // into 700 from PV and 200 from the battery, while FromPVToGrid is 300.
                var ret = PVGeneration + PacBatt + W;
                return ret < 0 ? 0f : ret;
            }
        }
        /// <summary>
        /// Delegates to CalculateSelfConsumptionRatio, which uses TotalConsumption and
        /// TotalGridConsumption below.
        /// </summary>
        [Ignore]
        public virtual float SelfConsumptionRatio
        {
            get { return this.CalculateSelfConsumptionRatio(); }
        }

        [Ignore]
        public virtual float PVGeneration
        {
            get { return PacPV; }
        }

        [Ignore]
        public float TotalGridConsumption
        {
            get { return FromGridToConsumption + FromGridToStorage; }
        }

        [Ignore]
        public float TotalConsumption
        {
            get { return Consumption + FromGridToStorage; }
        }
        /// <summary>
        /// Always true in this class, so every Diesel property returns 0 and every Public property
        /// passes its flow through. AVGSample_1_5_9 overrides this.
        /// </summary>
        [Ignore]
        public virtual bool OnGrid
        {
            get { return true; }
        }
        /// <summary>
        /// These OnGrid pairs route each grid flow and the ratio to either the public side or the
        /// diesel side, never both.
        /// </summary>
        [Ignore]
        public virtual float FromDieselGridToConsumption
        {
            get
            {
                return OnGrid ? 0 : FromGridToConsumption;
            }
        }
        [Ignore]
        public virtual float FromPublicGridToConsumption
        {
            get
            {
                return OnGrid ? FromGridToConsumption : 0;
            }
        }
        [Ignore]
        public virtual float FromPublicGridToStorage
        {
            get
            {
                return OnGrid ? FromGridToStorage : 0;
            }
        }
        [Ignore]
        public virtual float FromDieselGridToStorage
        {
            get
            {
                return OnGrid ? 0 : FromGridToStorage;
            }
        }
        [Ignore]
        public virtual float FromPVToPublicGrid
        {
            get
            {
                return OnGrid ? FromPVToGrid : 0;
            }
        }
        [Ignore]
        public virtual float FromPVToDieselGrid
        {
            get
            {
                return OnGrid ? 0 : FromPVToGrid;
            }
        }
        [Ignore]
        public virtual float SelfConsumptionRatioPublic
        {
            get
            {
                return OnGrid ? SelfConsumptionRatio : 0;
            }
        }
        [Ignore]
        public virtual float SelfConsumptionRatioDiesel
        {
            get
            {
                return OnGrid ? 0 : SelfConsumptionRatio;
            }
        }
    }
}
