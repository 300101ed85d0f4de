/*
 * Encrypts sound files and 16-byte keys, and checks each encrypted file by deciphering it back and
 * comparing bytes. EncipherFolder and EncipherFiles drive the per-file work: Convert (from the
 * partial class) writes the output, a second Convert deciphers it into a scratch file, and TheSame
 * compares that with the source. A failing output is renamed to .bad, and a text report is
 * returned through the ref string. The key helpers run Module1's cipher over four ints as two
 * 8-byte halves, using Key and NumRounds. CreatePLSAndECPFiles derives pulse timing from sample
 * data, and the static generators produce keys and short IDs.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Encryption
{
	public partial class XTEAEncryption
	{
		/// <summary>
		/// Every instance built with the rounds-only constructor stores this same array reference
		/// in Key, so writing to Key's elements there changes it for all of them.
		/// </summary>
		protected static int[] factoryPrivateKey = new int[] {-1, -1, -1, -1};
		public int[] Key;
		public int[] PublicKey;
		/// <summary>
		/// TheSame compares this with PublicKey before reading any file bytes. Only the
		/// three-argument constructor sets it, to four zeros.
		/// </summary>
		protected int[] _recoveredPublicKey;

		/// <summary>
		/// Cast to uint and passed to every Module1 cipher call; GetPrivateKeyFromWEVFile uses 32.
		/// </summary>
		public int NumRounds;

		/// <summary>
		/// Leaves PublicKey and _recoveredPublicKey unset. TheSame reads both, so it needs the
		/// three-argument constructor.
		/// </summary>
		public XTEAEncryption(int rounds)
		{
			NumRounds = rounds;
			Key = factoryPrivateKey;
		}

		public  XTEAEncryption(int rounds, int[] key, int[] publicKey)
		{
			NumRounds = rounds;
			Key = key;
			PublicKey = publicKey;
			_recoveredPublicKey = new int[4] {0, 0, 0, 0};
		}
    /// <summary>
    /// Leaves Key and both public-key arrays null and NumRounds zero.
    /// </summary>
    public XTEAEncryption()
    {
    }

		/// <summary>
		/// Both wrappers call Convert with a direction flag: true enciphers, false deciphers.
		/// </summary>
		public bool EncipherFile(string InputFileName, string OutputFileName)
		{
			return Convert(InputFileName, OutputFileName, true);
		}

		public bool DecipherFile(string InputFileName, string OutputFileName)
		{
			return Convert(InputFileName, OutputFileName, false);
		}

    /// <summary>
    /// Returns true only if the recovered and expected public keys match and both files have the
    /// same length and bytes.
    /// </summary>
    public bool TheSame(string InputFileName1, string InputFileName2)
		{
			bool TheSame = true;
			int value1;
			int value2;

		  if (_recoveredPublicKey[0] != PublicKey[0] || _recoveredPublicKey[1] != PublicKey[1] || _recoveredPublicKey[2] != PublicKey[2] || _recoveredPublicKey[3] != PublicKey[3])
		  {
		    TheSame = false;
		  }
		  else
		  {
        using FileStream finp1 = new FileStream(InputFileName1, FileMode.Open, FileAccess.Read, FileShare.Read);
			  using FileStream finp2 = new FileStream(InputFileName2, FileMode.Open, FileAccess.Read, FileShare.Read);

			  // Each byte of the first file must be matched by an equal byte from the second. A
			  // second file that runs out first gives false.
			  value1 = finp1.ReadByte();
			  if (value1 != -1)
			  {
			    do
			    {
			      value2 = finp2.ReadByte();
			      if (value2 == -1)
			      {
			        TheSame = false;
			        break;
			      }
			      else if (value1 != value2)
			      {
			        TheSame = false;
			        break;
			      }
            value1 = finp1.ReadByte();
			    } while (value1 != -1);
			  }

			  // Catches a second file that is longer than the first, including when the first file
			  // is empty.
			  if (finp2.ReadByte() != -1)
			  {
			    TheSame = false;
			  }

			  finp1.Close();
			  finp2.Close();
      }
      return TheSame;
		}

	  public unsafe void EncipherPrivateKey(int[] inputKey, int[] resultKey)
		{
			// The buffer size is bytes per int times the count, so four ints give a 16-byte
			// contiguous block.
			IntPtr keyPtr =
        Marshal.AllocHGlobal(Marshal.SizeOf(Key[0])*Key.Length);
			IntPtr privateKeyPtr =
        Marshal.AllocHGlobal(Marshal.SizeOf(inputKey[0])*inputKey.Length);
		  try
		  {
		    Marshal.Copy(Key, 0, keyPtr, Key.Length);
		    Marshal.Copy(inputKey, 0, privateKeyPtr, inputKey.Length);
		    // The block is processed in two calls with the same key: first at the buffer start,
		    // then 8 bytes in. Bytes 0–7 and 8–15 are each changed in place.
		    Module1.encipher((uint) NumRounds, (uint*) privateKeyPtr.ToPointer(), (uint*)keyPtr.ToPointer());
		    Module1.encipher((uint) NumRounds, (uint*) (((byte*) privateKeyPtr.ToPointer()) + 8), (uint*)keyPtr.ToPointer());
        // Copies inputKey.Length ints back, so resultKey needs at least that many elements. The
        // input was copied out first, so resultKey may be the same array as inputKey.
        Marshal.Copy(privateKeyPtr, resultKey, 0, inputKey.Length);
		  }
      finally
		  {
		    // Runs even if a cipher call throws, so both unmanaged buffers are released.
		    Marshal.FreeHGlobal(keyPtr);
		    Marshal.FreeHGlobal(privateKeyPtr);
		  }
		}

    /// <summary>
    /// Mirrors EncipherPrivateKey: same buffers and same two 8-byte halves, but each half goes to
    /// Module1.decipher.
    /// </summary>
    public unsafe void DecipherPrivateKey(int[] inputKey, int[] resultKey)
		{
			IntPtr keyPtr =
			  Marshal.AllocHGlobal(Marshal.SizeOf(Key[0])*Key.Length);
			IntPtr privateKeyPtr =
			  Marshal.AllocHGlobal(Marshal.SizeOf(inputKey[0])*inputKey.Length);
		  try
		  {
		    Marshal.Copy(Key, 0, keyPtr, Key.Length);
		    Marshal.Copy(inputKey, 0, privateKeyPtr, inputKey.Length);
		    Module1.decipher((uint) NumRounds, (uint*) privateKeyPtr.ToPointer(), (uint*)keyPtr.ToPointer());
		    Module1.decipher((uint) NumRounds, (uint*) (((byte*) privateKeyPtr.ToPointer()) + 8), (uint*)keyPtr.ToPointer());
		    Marshal.Copy(privateKeyPtr, resultKey, 0, inputKey.Length);
		  }
		  finally
		  {
		    Marshal.FreeHGlobal(keyPtr);
		    Marshal.FreeHGlobal(privateKeyPtr);
		  }
		}

    public bool EncipherFolder(string InputFolderName, string OutputFolderName, ref string report)
    {
      // locate all wav files in folder including subfolders
      // encrypt to directory-OutputDirectory
      // return a list of all generated files in report
      bool allFilesOK = true;
      string[] files;
      StringBuilder outputReport = new StringBuilder();
      StringBuilder temporary = new StringBuilder();
      string tempFile;

      try
      {
        // Searches recursively. tempFile has no .wav extension and is created after this listing,
        // so it never appears in files.
        files = Directory.GetFiles(InputFolderName, "*.wav", SearchOption.AllDirectories);
        outputReport.AppendFormat("Found {0} files in folder (including subfolder):\r\n{1}\r\n\r\nEncrypt and save files in:\r\n{2}\r\n\r\nEncrypted Files are:\r\n",
          files.Length, InputFolderName,OutputFolderName);

        Directory.CreateDirectory(OutputFolderName);

        // Scratch file for the decrypt-back check, overwritten for each file and deleted after the
        // loop.
        tempFile = InputFolderName + "\\temp";

        foreach (string file in files)
        {

          // Keeps only the text after the last backslash, so every output lands directly in
          // OutputFolderName. Replace swaps every ".wav" in the name, so "a.wav" becomes "a.wev".
          temporary = new StringBuilder(file.Substring(file.LastIndexOf(@"\") + 1));
          temporary.Replace(".wav", ".wev");
          outputReport.AppendLine(temporary.ToString());

          // make output filename
          temporary.Insert(0, @"\");
          temporary.Insert(0, OutputFolderName);
          // file encrypt
          string outputEncryptedFile = temporary.ToString();
          // The report treats a false result as a bad header, and the written output is renamed
          // from .wev to .bad.
          if (Convert(file, outputEncryptedFile, true) == false)
          {
            outputReport.AppendLine("Encryption failed because source file has a bad header. File extension chaged to 'bad'.");
            allFilesOK = false;
            File.Move(temporary.ToString(), temporary.Replace(".wev", ".bad").ToString());
          }
          else
          {
            // because this is a full encrypt/decryptfunction we need a temporary file

            Convert(temporary.ToString(), tempFile, false);

            // The .wev just written was deciphered into tempFile. It is compared byte for byte
            // with the source, and a mismatch also renames the output to .bad.
            if (TheSame(file, tempFile))
            {
              outputReport.AppendLine("Encryption OK");
            }
            else
            {
              outputReport.AppendLine("Encryption failed. File extension chaged to 'bad'.");
              allFilesOK = false;
              File.Move(temporary.ToString(), temporary.Replace(".wev", ".bad").ToString());
            }
          }
          outputReport.AppendLine("");
        }

        File.Delete(tempFile);
      }
      catch (Exception ex)
      {
        // Any exception ends the whole run: the partial report is dropped, and report holds only
        // the exception message.
        report = ex.Message;
        return false;
      }

      report = outputReport.ToString();
      return allFilesOK;
    }

    /// <summary>
    /// Branches on each source's extension: .ecg is copied, .ecp is reported as a failure, and .mhg
    /// only sets generateMHG. Other files may get pulse, lung and encrypted outputs, depending on
    /// the pair's flags. A missing source is reported but leaves allFilesOK unchanged.
    /// </summary>
    public bool EncipherFiles(
      Collection<SourceAndDestination> filesPath, 
      string OutputFolderName, ref string report)
    {
      bool allFilesOK = true;
      StringBuilder outputReport = new StringBuilder();
      StringBuilder destinationFile;
      bool encrypt;

      try
      {
        outputReport.AppendFormat("Found reference to {0} files in SimScope.xml and Sites.xml\r\n\r\nEncrypt and save files in:\r\n{1}\r\n\r\nEncrypted Files are:\r\n",
          filesPath.Count, OutputFolderName);

        Directory.CreateDirectory(OutputFolderName);

        // Scratch file in the output folder for the decrypt-back check, removed after all pairs.
        string tempFile = OutputFolderName + "\\temp";

        foreach (SourceAndDestination pair in filesPath)
        {
          // make output filename
          destinationFile = new StringBuilder(pair.DestinationFile);
          // The destination is OutputFolderName + "\" + DestinationFile, so "out" and "x.wev" give
          // "out\x.wev".
          destinationFile.Insert(0, @"\");
          destinationFile.Insert(0, OutputFolderName);

          // check if file exists
          if (File.Exists(pair.SourceFile) == true)
          {
            string fileType = Path.GetExtension(pair.SourceFile);

            if (fileType == ".ecg")
            {
              // no need to encrypt we can just save it and rename the extension
              string outECGFile = Path.ChangeExtension(destinationFile.ToString(), fileType);
              outputReport.AppendLine(string.Format("Copy file:\r\n{0}\r\nTo:\r\n{1}\r\n", pair.SourceFile, outECGFile));
              File.Copy(pair.SourceFile, outECGFile, true);
            }
            else if (fileType == ".ecp")
            {
              // ecp should NEVER be on the list because th pulse has already been generated
              // and the wave already contain the mark
              // we wont throw an exception because the rest of the files might be OK
              allFilesOK = false;

              outputReport.AppendLine(string.Format("Found ecp file: {0}\r\n" +
                                     "Associated to a Pulse condition and this should not exist. " +
                                     "Correct the database. File is skipped.\r\n", pair.SourceFile));
            }
            else if (fileType == ".mhg")
            {
              // A field of a struct-typed foreach variable cannot be assigned, so pair is a
              // reference type. This flag and the SourceFile change below are therefore seen in
              // the caller's collection.
              pair.generateMHG = true;
            }
            else
            {
              // encrypt and save, should be ba4 as well
              outputReport.AppendLine(string.Format(
                "Encrypt file:\r\n{0}\r\nAnd save to:\r\n{1}", 
                  pair.SourceFile, destinationFile.ToString()));

              // should we save the pulse file?
              if (pair.generatePulse == true)
              {
                // create .pls and .ecp files
                string retVal = CreatePLSAndECPFiles(pair.SourceFile, destinationFile.ToString());
                // A null return means success; any other string is error text and goes into the
                // report.
                if (retVal == null)
                {
                  outputReport.AppendLine("ECG and ECP file OK.");
                }
                else // failed to create...
                {
                  outputReport.AppendLine(retVal);
                  allFilesOK = false;
                }
                
              }

              if (pair.generateLung == true)
              {
                // A fresh, empty LPI_t is passed each time, and its contents are not read
                // afterwards.
                LPI_t lpi = new LPI_t();
                string retVal = Module1.CreateLNGFile(pair.SourceFile, destinationFile.ToString(), lpi);
                if (retVal == null)
                {
                  outputReport.AppendLine("LNG file OK.");
                }
                else // failed to create...
                {
                  outputReport.AppendLine(retVal);
                  allFilesOK = false;
                }
              }

              if (pair.saveWEV == true)
              {
                if (pair.generateLung == true)
                {
                  // we must write a temporary file because when the lungsound is written 
                  // as a 500 sample version of the ECG it uses the 48bit format and ECG uses
                  // the 16bit format, 
                  // the effect is that 1/3 of the file will be omitted if the lung sound 
                  // is overwritten on the ECG file
                  string retVal = Module1.ModifyLungSoundFiles(pair.SourceFile, destinationFile.ToString());
                  // On success the .wam output replaces pair.SourceFile as the file to encrypt.
                  // The .lng file is deleted unless keepLung is set.
                  if (retVal == null)
                  {
                    if (pair.keepLung == false)
                    {
                      File.Delete(Path.ChangeExtension(destinationFile.ToString(), ".lng"));
                    }
                    outputReport.AppendLine("WAM file OK.");
                    pair.SourceFile = Path.ChangeExtension(destinationFile.ToString(), ".wam");
                  }
                  else // failed to create...
                  {
                    outputReport.AppendLine(retVal);
                    allFilesOK = false;
                    // Skips encryption, the .wam cleanup and the blank report line for this pair.
                    continue;
                  }
                }
                // file encrypt
                encrypt = Convert(pair.SourceFile, destinationFile.ToString(), true);
                if (encrypt == false)
                {
                  outputReport.AppendLine("Encryption failed because source file has a bad header. File extension changed to 'bad'.");
                  allFilesOK = false;
                  File.Move(destinationFile.ToString(), destinationFile.Replace(".wev", ".bad").ToString());
                }
                else
                {
                  // because this is a full encrypt/decryptfunction we need a temporary file
                  Convert(destinationFile.ToString(), tempFile, false);

                  // Compares against the current SourceFile, which may be the intermediate .wam.
                  if (TheSame(pair.SourceFile, tempFile))
                  {
                    outputReport.AppendLine("Encryption OK");
                  }
                  else
                  {
                    outputReport.AppendLine("Encryption failed. File extension changed to 'bad'.");
                    allFilesOK = false;
                    File.Move(destinationFile.ToString(), destinationFile.Replace(".wev", ".bad").ToString());
                  }
                }
                // The .wam is an intermediate file, deleted once it has been encrypted and
                // checked.
                if (Path.GetExtension(pair.SourceFile) == ".wam")
                {
                  File.Delete(pair.SourceFile);
                }
                outputReport.AppendLine("");
                
              }
              else
              {
                outputReport.AppendLine("Skip generating encrypted file");
                outputReport.AppendLine("");
              }
            }
          }
          else
          {
            outputReport.AppendLine(string.Format(
              "File:\r\n{0}\r\nCould not be found. Skip encryption.\r\n", pair.SourceFile));
          }
        }

        File.Delete(tempFile);
      }
      catch (Exception ex)
      {
        report = ex.Message;
        return false;
      }

      report = outputReport.ToString();
      return allFilesOK;
    }

    /// <summary>
    /// Writes pulse offsets and periods as text lines to a .pls file beside OutputFileName, and the
    /// periods as ushorts to a .ecp file. Returns null on success, otherwise a message.
    /// </summary>
    public static string CreatePLSAndECPFiles(string fn, string OutputFileName)
    {
			try
			{
				string plsFileName = Path.ChangeExtension(OutputFileName, ".pls");

				string ecpFileName = Path.ChangeExtension(OutputFileName, ".ecp");

				using StreamWriter sw = new StreamWriter(plsFileName);
				using BinaryWriter bw = new BinaryWriter(File.Open(ecpFileName, FileMode.Create));

				using BinaryReader br = new BinaryReader(File.Open(fn, FileMode.Open));

				// Skips 40 bytes and reads the next UInt32 as the data length in bytes. Each frame
				// is 4 bytes, so 4000 bytes give 1000 samples.
				br.ReadBytes(40); //read data file header

				UInt32 FileLengthInBytes = br.ReadUInt32();

				sw.WriteLine("FILE_LENGTH_IN_SAMPLES={0}", FileLengthInBytes / 4);

				UInt32 k = 1; // pulse count
				UInt32 prevOffset = 0;
				UInt32 firstOffset = 0;
				Int16 wave_val1, wave_val2;
				wave_val2 = br.ReadInt16();
				wave_val1 = br.ReadInt16();
				// The UInt16 cast turns the band test into one compare: -100..100 maps to 0..200,
				// and anything outside lands above 200. For example -150 gives -50, which becomes
				// 65486, so the result is 1; 50 gives 150, so the result is 0.
				UInt16 WaveThr = (UInt16)(((UInt16)(wave_val1 + 100) > 200) ? 1 : 0);

				// Frame 0 was read above, so the loop starts at byte 4. Each frame holds two Int16
				// values, and only the second is tested.
				for (UInt32 i = 4; i < FileLengthInBytes; i += 4)
				{
					Int16 wave_val3, wave_val4;
					wave_val4 = br.ReadInt16();
					wave_val3 = br.ReadInt16();

					// A pulse is counted when two consecutive tested values are both outside the
					// band while WaveThr is 0. WaveThr then stays 1 until two consecutive values
					// are both inside the band.
					if ((UInt16)(wave_val3 + 100) <= 200) // <= 100 && >= -100
					{
						if (((UInt16)(wave_val1 + 100) <= 200) && WaveThr == 1) WaveThr = 0;
					}
					else if (wave_val1 > 100 || wave_val1 < -100)
					{
						if (WaveThr == 0)
						{
							WaveThr = 1;
							if (k == 1)
							{
								k = 2;
								// Offsets are in samples, the byte position divided by 4; for
								// example i = 400 gives sample 100.
								UInt32 offs = i >> 2;
								sw.WriteLine("OFFSET_PULSE_{0}={1}", 1, offs);

								firstOffset = offs;
							}
							else
							{
								UInt32 offs = i >> 2;
								// The period is the gap in samples since the previous pulse, so
								// pulses at 100 and 350 give 250. Only periods are written to the
								// .ecp file.
								UInt32 per = offs - prevOffset;
								sw.WriteLine("PERIOD_PULSE_{0}={1}", k - 1, per);
								UInt32 j = k;
								k++;
								sw.WriteLine("OFFSET_PULSE_{0}={1}", j, offs);
								bw.Write((ushort)per);
							}

							prevOffset = i >> 2;

						}
					}


					wave_val1 = wave_val3;

				}

				// The closing period wraps from the last pulse to the end and on to the first
				// pulse. With 1000 samples, the last pulse at 900 and the first at 50, it is 100 +
				// 50 = 150. With no pulse found it equals the sample count.
				UInt32 per1 = ((FileLengthInBytes >> 2) - prevOffset) + firstOffset;
				sw.WriteLine("PERIOD_PULSE_{0}={1}", k - 1, per1);
				bw.Write((ushort)per1);
				// The .ecp file ends with the closing period followed by the first offset.
				bw.Write((ushort)firstOffset);

				br.Close();
				sw.Close();


				File.Delete(plsFileName);

				bw.Close();
			}
			catch (Exception e)
			{
				// A failed read, such as one past the end of a short file, comes back as a message
				// naming the source file instead of an exception.
				return String.Format("CreatePLSAndECPFiles() throws exception:{0} at file: {1}", e.Message, fn);
			}

			return null;
		}

    /// <summary>
    /// Calls Module1.CreateLNGFile with a fresh LPI_t and returns its null-or-message result.
    /// </summary>
    public static string CreateLNGFileTemp(string source, string output)
    {
      LPI_t lpi = new LPI_t();
      return Module1.CreateLNGFile(source, output, lpi);
    }

		/// <summary>
		/// Reads four ints starting at byte 44 and deciphers them into StanPatPrivateKey with a
		/// 32-round instance. Both arrays must already hold four elements. Returns true whenever no
		/// exception escapes.
		/// </summary>
		public static bool GetPrivateKeyFromWEVFile(string file, ref int[] StanPatPrivateKey, ref int[] StanPatPublicKey)
		{
			const int numOfBinData = 44;

			FileStream fin1;
			fin1 = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);

			try
			{
				fin1.Position = numOfBinData;

				for (int Index = 0; Index < 4; Index++)
				{
          // we cannot use ReadInt32 because we need to handle it as a ONE BYTE...
          StanPatPublicKey[Index] = fin1.ReadByte();                 // LSB
          // Bytes are least significant first, so 78 56 34 12 (hex) gives 0x12345678.
          StanPatPublicKey[Index] += fin1.ReadByte() * 0x0100;       // HSB
          StanPatPublicKey[Index] += fin1.ReadByte() * 0x010000;     // next
          StanPatPublicKey[Index] += fin1.ReadByte() * 0x01000000;   // next further
				}

				// This constructor sets Key to factoryPrivateKey, so the stored value is
				// deciphered under that shared key.
				XTEAEncryption XTEA = new XTEAEncryption(32);
				XTEA.DecipherPrivateKey(StanPatPublicKey, StanPatPrivateKey);
			}
			finally
			{
				// Runs in finally, so the file is closed even if a read or the decipher throws.
				fin1.Close();
			}
			return true;
		}

    /// <summary>
    /// Fills 16 bytes from the cryptographic generator and reinterprets four consecutive 4-byte
    /// groups as ints.
    /// </summary>
    public static int[] GenerateRandomKey()
    {
      System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();

      // create a random and unique key set for each file based.
      Byte[] cSeed = new Byte[16];
      rng.GetBytes(cSeed);
      return new int[]
      {
        (int)BitConverter.ToUInt32(cSeed, 0), (int)BitConverter.ToUInt32(cSeed, 4),
        (int)BitConverter.ToUInt32(cSeed, 8), (int)BitConverter.ToUInt32(cSeed, 12)
      };
    }

    /// <summary>
    /// Returns a fixed, repeating key as a new array on each call.
    /// </summary>
    public static int[] GenerateDebugKey()
    {
      return new int[]
      {
        0x11111111, 0x22222222,
        0x33333333, 0x44444444
      };
    }

    /// <summary>
    /// Builds a three-character ID: a digit from 1 to 8, then two characters from A–Z and 0–9.
    /// </summary>
    public static string GenerateRandomSoundID()
    {
      string strAllowedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890";
      string strNumbers = "12345678"; // no zero allowed
      RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
      byte[] cSeed = new byte[3];
      // Non-zero bytes run 1–255 and are reduced modulo the alphabet size. For example 9 % 8 = 1
      // picks '2' first, and 200 % 36 = 20 picks 'U'.
      rng.GetNonZeroBytes(cSeed);
      StringBuilder stringBuilder = new StringBuilder(3);
      for (int j = 0; j < cSeed.Length; j++)
      {
        if (j == 0)
          stringBuilder.Append(strNumbers[cSeed[j] % strNumbers.Length]);
        else
          stringBuilder.Append(strAllowedChars[cSeed[j] % strAllowedChars.Length]);
      }

      return stringBuilder.ToString();
    }
	}
}
