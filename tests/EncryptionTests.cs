/*
 * Checks the XTEA file cipher. A wave file goes through EncipherFile and DecipherFile unchanged,
 * and its key pair can be read back from the enciphered file. The key rounds match the vectors
 * given in the test. EncipherFiles writes the .wev and side files with a report, and refuses bad
 * headers, a mismatched key pair or an unusable lung sound. Each test gets its own temp folder,
 * made in the constructor and deleted in Dispose. Inputs are built with Wave, and PublicKeyOf
 * supplies the public key that belongs to the shared private key.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Encryption;
using Xunit;

namespace t1.Tests
{
    public class EncryptionTests : IDisposable
    {
        /// <summary>
        /// Shared by every test. Each instance that encrypts pairs it with PublicKeyOf(PrivateKey),
        /// except the mismatch test, which passes it as its own public key.
        /// </summary>
        static readonly int[] PrivateKey = XTEAEncryption.GenerateDebugKey();
        /// <summary>
        /// xUnit makes a new instance per test, so each test writes into its own folder. The "N"
        /// format gives 32 hex digits with no hyphens.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "enc" + Guid.NewGuid().ToString("N"));

        public EncryptionTests() { Directory.CreateDirectory(dir); }
        /// <summary>
        /// The delete is recursive, so every file a test wrote goes with the folder.
        /// </summary>
        public void Dispose() { Directory.Delete(dir, true); }

        // The public key the device holds: its private key enciphered with the factory key.
        static int[] PublicKeyOf(int[] privateKey)
        {
            int[] publicKey = new int[4];
            // The private key goes in as plain text and comes out in publicKey. The round-trip
            // test expects GetPrivateKeyFromWEVFile to return exactly this array.
            new XTEAEncryption(32).EncipherPrivateKey(privateKey, publicKey);
            return publicKey;
        }

        // 16-bit stereo wave with the 44-byte header: first channel sound, second channel mark (either sign).
        string Wave(string name, int frames, Func<int, bool> marked)
        {
            string path = Path.Combine(dir, name);
            using (var bw = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size is 36 plus the data bytes. With 13 frames it is 36 + 52 = 88, and
                // the file is 8 + 88 = 96 bytes, 44 of them header.
                bw.Write("RIFF".ToCharArray()); bw.Write(36 + frames * 4); bw.Write("WAVEfmt ".ToCharArray());
                // Chunk size 16, PCM format 1, two channels, 44100 frames per second and 44100 * 4
                // bytes per second.
                bw.Write(16); bw.Write((short)1); bw.Write((short)2); bw.Write(44100); bw.Write(44100 * 4);
                // Four bytes per frame and 16 bits per sample, then the data tag and size. Other
                // tests overwrite byte 22 (the channel count) and byte 36 (the start of "data").
                bw.Write((short)4); bw.Write((short)16); bw.Write("data".ToCharArray()); bw.Write(frames * 4);
                // The first channel ramps by 37 per frame, so no two frames match. The mark
                // changes sign with frame parity, so marked frame 3 writes -389 and -1000.
                for (int i = 0; i < frames; i++) { bw.Write((short)(i * 37 - 500)); bw.Write((short)(marked(i) ? (i % 2 == 0 ? 1000 : -1000) : 0)); }
            }
            return path;
        }

        [Fact]
        public void ConvertThereAndBackGivesTheSameBytesAndTheKey()
        {
            // Eight rounds here against 32 in PublicKeyOf; the key found back in the file must
            // still match.
            var xtea = new XTEAEncryption(8, PrivateKey, PublicKeyOf(PrivateKey));
            string wav = Wave("a.wav", 13, i => i == 3), wev = Path.Combine(dir, "a.wev"), back = Path.Combine(dir, "b.wav");

            Assert.True(xtea.EncipherFile(wav, wev));
            byte[] plain = File.ReadAllBytes(wav), cipher = File.ReadAllBytes(wev);
            // The enciphered file carries four extra ints, 16 bytes: 96 plain against 112
            // enciphered.
            Assert.Equal(plain.Length + 16, cipher.Length);
            Assert.Equal(plain.Take(44), cipher.Take(44));
            // Data starts at byte 44 in the plain file and at byte 60 in the enciphered one, so
            // the extra 16 bytes sit right after the copied header. The first 12 frames must
            // differ.
            Assert.NotEqual(plain.Skip(44).Take(48), cipher.Skip(60).Take(48));

            int[] privateKey = new int[4], publicKey = new int[4];
            // Static call: both keys come from the file alone, with no instance.
            Assert.True(XTEAEncryption.GetPrivateKeyFromWEVFile(wev, ref privateKey, ref publicKey));
            Assert.Equal(PrivateKey, privateKey);
            Assert.Equal(PublicKeyOf(PrivateKey), publicKey);

            Assert.True(xtea.DecipherFile(wev, back));
            Assert.Equal(plain, File.ReadAllBytes(back));
            // A byte compare and the class's own TheSame must both agree that the copy equals the
            // source.
            Assert.True(xtea.TheSame(wav, back));
        }

        [Fact]
        public void XteaRoundsMatchTheStandardVectors()
        {
            // key 000102030405060708090a0b0c0d0e0f: 4142434445464748 -> 497df3d072612cb5,
            // 4141414141414141 -> e78f2d13744341d8 (32 rounds, big-endian words)
            var xtea = new XTEAEncryption(32, new[] { 0x00010203, 0x04050607, 0x08090A0B, 0x0C0D0E0F }, null);
            // Two 64-bit blocks, as four ints with the high word first, go through the key-cipher
            // methods.
            int[] plain = { 0x41424344, 0x45464748, 0x41414141, 0x41414141 }, cipher = new int[4], back = new int[4];
            xtea.EncipherPrivateKey(plain, cipher);
            // unchecked is needed because 0xE78F2D13 is above int.MaxValue and only fits as a
            // negative int.
            Assert.Equal(new[] { 0x497DF3D0, 0x72612CB5, unchecked((int)0xE78F2D13), 0x744341D8 }, cipher);
            xtea.DecipherPrivateKey(cipher, back);
            Assert.Equal(plain, back);
        }

        [Fact]
        public void EncipherFilesWritesWevEcpLngAndReport()
        {
            string outDir = Path.Combine(dir, "out"), report = null;
            // Heart marks frames 5, 20 and 35 of 40. Lung marks frames 5 to 14 of 30, a single
            // breath in.
            var files = new Collection<SourceAndDestination>
            {
                new SourceAndDestination { SourceFile = Wave("heart.wav", 40, i => i % 15 == 5), DestinationFile = "HRT01R0.wev", generatePulse = true, saveWEV = true },
                new SourceAndDestination { SourceFile = Wave("lung.wav", 30, i => i >= 5 && i < 15), DestinationFile = "LNG01R0.wev", generateLung = true, keepLung = true, saveWEV = true },
            };
            var xtea = new XTEAEncryption(8, PrivateKey, PublicKeyOf(PrivateKey));

            // The report is the failure message, so a failing batch shows why it failed.
            Assert.True(xtea.EncipherFiles(files, outDir, ref report), report);
            foreach (string name in new[] { "HRT01R0.wev", "HRT01R0.ecp", "LNG01R0.wev", "LNG01R0.lng" })
                Assert.True(File.Exists(outDir + "\\" + name), name);
            // Even with keepLung set, no .wam is expected in the output; the marked lung sound
            // goes into the .wev instead.
            Assert.False(File.Exists(outDir + "\\LNG01R0.wam"));
            Assert.Contains("ECG and ECP file OK.", report);
            Assert.Contains("LNG file OK.", report);
            Assert.Contains("WAM file OK.", report);
            // Splitting on the phrase gives one more piece than there are matches, so three pieces
            // mean one "Encryption OK" per file.
            Assert.Equal(2, report.Split(new[] { "Encryption OK" }, StringSplitOptions.None).Length - 1);

            // .lng: nrSamples, typeFirst (0 = starts breathing out), count, then offset/length per phase
            int[] lng = Enumerable.Range(0, 9).Select(i => BitConverter.ToInt32(File.ReadAllBytes(outDir + "\\LNG01R0.lng"), i * 4)).ToArray();
            // Frames 0–4 are out (offset 0, length 5), 5–14 in (5, 10) and 15–29 out (15, 15).
            // That gives 30 samples, a first phase of 0 and 3 phases.
            Assert.Equal(new[] { 30, 0, 3, 0, 5, 5, 10, 15, 15 }, lng);

            // the lung .wev holds the marked sound: sound kept, mark 32767 while breathing in
            string wam = Path.Combine(dir, "lung.wam");
            Assert.True(xtea.DecipherFile(outDir + "\\LNG01R0.wev", wam));
            byte[] source = File.ReadAllBytes(Path.Combine(dir, "lung.wav")), marked = File.ReadAllBytes(wam);
            Assert.Equal(source.Length, marked.Length);
            // Frame 5's first channel, at 44 + 20 bytes, is copied unchanged.
            Assert.Equal(BitConverter.ToInt16(source, 44 + 5 * 4), BitConverter.ToInt16(marked, 44 + 5 * 4));
            // The mark channel sits 2 bytes into each frame. Frames 4 and 15 stay 0, while 5 and
            // 14 (the first and last of the breath) carry 32767 whatever sign the source had.
            Assert.Equal(new short[] { 0, 32767, 32767, 0 }, new[] { 4, 5, 14, 15 }.Select(i => BitConverter.ToInt16(marked, 44 + i * 4 + 2)));
        }

        [Fact]
        public void BadHeaderIsRefusedAndRenamedBad()
        {
            string outDir = Path.Combine(dir, "out"), report = null, bad = Wave("bad.wav", 4, i => false);
            byte[] bytes = File.ReadAllBytes(bad);
            bytes[36] = (byte)'L'; // no "data" chunk at 36
            File.WriteAllBytes(bad, bytes);
            var files = new Collection<SourceAndDestination> { new SourceAndDestination { SourceFile = bad, DestinationFile = "BAD01R0.wev", saveWEV = true } };

            Assert.False(new XTEAEncryption(8, PrivateKey, PublicKeyOf(PrivateKey)).EncipherFiles(files, outDir, ref report));
            Assert.Contains("bad header", report);
            // The destination keeps its name with the extension .bad, and no .wev is left behind.
            Assert.True(File.Exists(outDir + "\\BAD01R0.bad"));
            Assert.False(File.Exists(outDir + "\\BAD01R0.wev"));
        }

        [Fact]
        public void PublicKeyNotOfThePrivateKeyFailsTheCheck()
        {
            string outDir = Path.Combine(dir, "out"), report = null;
            var files = new Collection<SourceAndDestination> { new SourceAndDestination { SourceFile = Wave("a.wav", 8, i => false), DestinationFile = "A01R0.wev", saveWEV = true } };

            // The private key is passed where the public key belongs, so the pair does not match;
            // the file still lands, but as .bad.
            Assert.False(new XTEAEncryption(8, PrivateKey, PrivateKey).EncipherFiles(files, outDir, ref report));
            Assert.Contains("Encryption failed. File extension changed to 'bad'.", report);
            Assert.True(File.Exists(outDir + "\\A01R0.bad"));
        }

        [Fact]
        public void LungSoundWithoutBreathingOrNotStereoIsRefused()
        {
            string output = Path.Combine(dir, "temp");
            // Neither all-unmarked nor all-marked changes phase, so both are refused.
            Assert.Contains("No breathing period", XTEAEncryption.CreateLNGFileTemp(Wave("flat.wav", 20, i => false), output));
            Assert.Contains("No breathing period", XTEAEncryption.CreateLNGFileTemp(Wave("held.wav", 20, i => true), output));

            string mono = Wave("mono.wav", 20, i => i < 10);
            byte[] bytes = File.ReadAllBytes(mono);
            // Byte 22 is the low byte of the channel count; setting it to 1 makes the file mono.
            bytes[22] = 1;
            File.WriteAllBytes(mono, bytes);
            Assert.Contains("bad header", XTEAEncryption.CreateLNGFileTemp(mono, output));
            // output has no extension; a refused file writes no .lng next to it.
            Assert.False(File.Exists(output + ".lng"));
        }
    }
}
