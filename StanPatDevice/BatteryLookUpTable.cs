namespace StanPatDevice
{
    /// <summary>
    /// One row of the battery table: the lowest cell voltage that still gives this percentage.
    /// </summary>
    public class BatteryLookUpTable
    {
        public float voltage;
        public int percent;

        public BatteryLookUpTable(float voltage, int percent)
        {
            this.voltage = voltage;
            this.percent = percent;
        }
    }
}
