internal partial class Module1
{
    internal static unsafe void encipher(uint num_rounds, uint* v, uint* key)
    {
        throw new System.NotImplementedException();
    }

    internal static unsafe void decipher(uint num_rounds, uint* v, uint* key)
    {
        throw new System.NotImplementedException();
    }

    internal static string CreateLNGFile(string source, string output, LPI_t lpi)
    {
        throw new System.NotImplementedException();
    }

    internal static string ModifyLungSoundFiles(string source, string output)
    {
        throw new System.NotImplementedException();
    }
}
