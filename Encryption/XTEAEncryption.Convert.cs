using System.IO;

namespace Encryption
{
	public partial class XTEAEncryption
	{
		// A .wev file is the .wav file with a 16-byte key block between its 44-byte header and its data:
		//   0..43   the wave header, unchanged
		//   44..59  the private key enciphered with the factory key (32 rounds), four Int32 LSB first,
		//           as GetPrivateKeyFromWEVFile reads it; it is the public key TheSame compares
		//   60..    the data, each whole 8-byte block enciphered with Key (NumRounds rounds); the last
		//           0 to 7 bytes stay as they are
		// Deciphering gives the .wav back byte for byte and keeps the key block in _recoveredPublicKey.
		// Returns false when the header is not a plain 44-byte wave header (RIFF, WAVE, "fmt " and
		// "data" at 36); the output file is then left empty for the caller to rename.
		public unsafe bool Convert(string inFile, string outFile, bool encipher)
		{
			const int numOfBinData = 44;

			FileStream fin = new FileStream(inFile, FileMode.Open, FileAccess.Read, FileShare.Read);
			FileStream fout = new FileStream(outFile, FileMode.Create, FileAccess.Write);

			try
			{
				byte[] header = new byte[numOfBinData];
				if (ReadBlock(fin, header) != numOfBinData || !IsWaveHeader(header))
				{
					return false;
				}
				fout.Write(header, 0, numOfBinData);

				BinaryWriter bw = new BinaryWriter(fout);
				if (encipher)
				{
					int[] publicKey = new int[4];
					XTEAEncryption XTEA = new XTEAEncryption(32);
					XTEA.EncipherPrivateKey(Key, publicKey);
					for (int Index = 0; Index < 4; Index++)
					{
						bw.Write(publicKey[Index]);
					}
				}
				else
				{
					byte[] keyBlock = new byte[16];
					if (ReadBlock(fin, keyBlock) != keyBlock.Length)
					{
						return false;
					}
					_recoveredPublicKey = new int[4];
					for (int Index = 0; Index < 4; Index++)
					{
						_recoveredPublicKey[Index] = System.BitConverter.ToInt32(keyBlock, Index * 4);
					}
				}

				byte[] data = new byte[fin.Length - fin.Position];
				int length = ReadBlock(fin, data);

				fixed (byte* dataPtr = data)
				fixed (int* keyPtr = Key)
				{
					for (int offset = 0; offset + 8 <= length; offset += 8)
					{
						if (encipher)
						{
							Module1.encipher((uint) NumRounds, (uint*) (dataPtr + offset), (uint*) keyPtr);
						}
						else
						{
							Module1.decipher((uint) NumRounds, (uint*) (dataPtr + offset), (uint*) keyPtr);
						}
					}
				}

				bw.Write(data, 0, length);
				bw.Flush();
			}
			finally
			{
				fin.Close();
				fout.Close();
			}
			return true;
		}

		private static int ReadBlock(FileStream fin, byte[] buffer)
		{
			int total = 0;
			int count;
			while (total < buffer.Length && (count = fin.Read(buffer, total, buffer.Length - total)) > 0)
			{
				total += count;
			}
			return total;
		}

		private static bool IsWaveHeader(byte[] header)
		{
			return header[0] == 'R' && header[1] == 'I' && header[2] == 'F' && header[3] == 'F'
				&& header[8] == 'W' && header[9] == 'A' && header[10] == 'V' && header[11] == 'E'
				&& header[12] == 'f' && header[13] == 'm' && header[14] == 't' && header[15] == ' '
				&& header[36] == 'd' && header[37] == 'a' && header[38] == 't' && header[39] == 'a';
		}
	}
}
