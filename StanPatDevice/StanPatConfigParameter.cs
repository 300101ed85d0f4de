namespace StanPatDevice
{
    /// <summary>
    /// How a selection is saved: the play mode and site verification lock written into the
    /// playlist, and whether the playlist is built here (WiFiMode false) or left to the Wi-Fi path.
    /// </summary>
    public class StanPatConfigParameter
    {
        public bool LockSiteVerification;
        public int PlayMode;
        public bool WiFiMode;
        public bool SaveSitesNumberOnly;

        public StanPatConfigParameter()
        {
            PlayMode = (int)PlayModeEnum.bySiteID;
        }

        public StanPatConfigParameter(bool lockSiteVerification, int playMode, bool wiFiMode = false, bool saveSitesNumberOnly = false)
        {
            LockSiteVerification = lockSiteVerification;
            PlayMode = playMode;
            WiFiMode = wiFiMode;
            SaveSitesNumberOnly = saveSitesNumberOnly;
        }
    }

    /// <summary>
    /// Play modes of the device ("Mode 1" and "Mode 2" in its voice prompts).
    /// </summary>
    public enum PlayModeEnum
    {
        bySiteID = 1,
        byVerification = 2
    }
}
