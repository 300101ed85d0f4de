internal partial class Module1
{
    /// <summary>
    /// The file length the device answered to `rd &lt;name&gt;`: a decimal number of bytes. A file the
    /// device does not have is answered with 0; an answer that is not a number also gives 0, so the
    /// caller skips that file.
    /// </summary>
    internal static uint GetFileLength(StanPatDevice.StanPatDeviceClass spd)
    {
        uint length;
        if (!uint.TryParse(spd.LastReceivedResponse, out length))
            return 0;
        return length;
    }
}
