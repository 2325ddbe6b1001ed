/*
 * Computes the share of total consumption not drawn from the grid, as a percentage clamped between
 * 0 and 100.
 */
namespace EMSDataLogger.Model
{
    public static class ISampleBaseExtensions
    {
        public static float CalculateSelfConsumptionRatio(this ISampleSelfConsumptionRatio sample)
        {
            var ret = 0f;
            // Example: TotalConsumption 800 and TotalGridConsumption 200 give 75. A total of zero
            // or less counts as fully self-consumed and gives 100.
            if (sample.TotalConsumption > 0)
                ret = 100 * (sample.TotalConsumption - sample.TotalGridConsumption) / sample.TotalConsumption;
            else
                ret = 100;
            if (ret > 100)
                ret = 100;
            if (ret < 0)
                ret = 0;
            return ret;
        }
    }
}
