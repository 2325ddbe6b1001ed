using System;

namespace EMSDataLogger.Model
{
    /// <summary>
    /// Singleton built in the static constructor. It maps a version string to the sample subclass
    /// for that data layout.
    /// </summary>
    public class AVGSampleFactory
    {
        public static AVGSampleFactory Instance { get; private set; }
        static AVGSampleFactory()
        {
            Instance = new AVGSampleFactory();
        }

        readonly Version _v135 = new Version("1.3.5");
        readonly Version _v1392 = new Version("1.3.92");
        readonly Version _v159 = new Version("1.5.9");
        private AVGSampleFactory()
        {

        }

        /// <summary>
        /// Falls back to a plain AVGSample if creating the instance throws.
        /// </summary>
        public AVGSample Get(string version)
        {
            try
            {
                var type = AVGSampleType(version);
                if (type != null)
                    return Activator.CreateInstance(type) as AVGSample;
                else return null;
            }
            catch (Exception)
            {
                //If don't manage to get the right type, we just return the model with the less features
                return new AVGSample();
            }
        }

        public System.Type AVGSampleType(string version)
        {
            try
            {
                // The Version constructor throws on null or malformed text, and the catch turns
                // that into the base AVGSample type.
                var v = new Version(version);
                //Specific to VALDANOR SUNNY INVERTER
                if (v.Major == 0 && v.Minor == 0 && v.Build >= 7)
                    return typeof(AVGSampleValdanor);
                // Components compare numerically: "1.3.10" is below 1.3.92 and maps to
                // AVGSample_1_3_5. "1.3" has no build part and sorts below 1.3.5.
                if (v < _v135)
                    return typeof(AVGSample);
                if (v < _v1392)
                    return typeof(AVGSample_1_3_5);
                if (v < _v159)
                    return typeof(AVGSample_1_3_92);
                else
                    return typeof(AVGSample_1_5_9);
            }
            catch (Exception)
            {
                //If can not get the right version corresponding to the data we just
                //return the smallest model
                return typeof(AVGSample);
            }
        }
    }
}
