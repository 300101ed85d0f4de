internal partial class Module1
{
    internal static uint GetFileLength(StanPatDevice.StanPatDeviceClass spd)
    {
        throw new System.NotImplementedException();
    }
}
