namespace Encryption
{
	public partial class XTEAEncryption
	{
		public bool Convert(string inFile, string outFile, bool encipher)
		{
			throw new System.NotImplementedException();
		}
	}
}
