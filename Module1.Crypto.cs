internal partial class Module1
{
    /// <summary>
    /// XTEA: enciphers the two 32-bit words v[0], v[1] in place with the 128-bit key key[0..3] in
    /// num_rounds rounds (delta 0x9E3779B9).
    /// </summary>
    internal static unsafe void encipher(uint num_rounds, uint* v, uint* key)
    {
        uint v0 = v[0];
        uint v1 = v[1];
        uint sum = 0;
        const uint delta = 0x9E3779B9;
        for (uint i = 0; i < num_rounds; i++)
        {
            v0 += (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + key[sum & 3]);
            sum += delta;
            v1 += (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + key[(sum >> 11) & 3]);
        }
        v[0] = v0;
        v[1] = v1;
    }

    /// <summary>
    /// XTEA: the inverse of encipher with the same key and number of rounds.
    /// </summary>
    internal static unsafe void decipher(uint num_rounds, uint* v, uint* key)
    {
        uint v0 = v[0];
        uint v1 = v[1];
        const uint delta = 0x9E3779B9;
        uint sum = unchecked(delta * num_rounds);
        for (uint i = 0; i < num_rounds; i++)
        {
            v1 -= (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + key[(sum >> 11) & 3]);
            sum -= delta;
            v0 -= (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + key[sum & 3]);
        }
        v[0] = v0;
        v[1] = v1;
    }

    /// <summary>
    /// Writes the lung-period file (output with extension ".lng") of a lung sound and fills lpi with
    /// it. The lung sound is a 16-bit stereo wave with the 44-byte header: first channel the sound,
    /// second channel the breathing mark, above 100 or below -100 while breathing in (the same mark
    /// rule as the pulses of a heart sound). The file is cut into its breathing phases, in turn in
    /// and out; each phase is a LungPeriod_t (offset and length in samples), typeFirst is 1 when
    /// the first phase is a breath in and 0 when it is a breath out, nrSamples the samples in the
    /// file. The .lng holds, as little-endian Int32: nrSamples, typeFirst, the number of phases, then
    /// offset and length of each phase. Returns null on success, else the error text; a sound with
    /// no change of phase has no breathing period and is refused.
    /// </summary>
    internal static string CreateLNGFile(string source, string output, LPI_t lpi)
    {
        try
        {
            byte[] wave;
            string error = ReadLungPeriods(source, lpi, out wave);
            if (error != null)
            {
                return error;
            }

            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(System.IO.File.Open(System.IO.Path.ChangeExtension(output, ".lng"), System.IO.FileMode.Create));
            try
            {
                bw.Write(lpi.nrSamples);
                bw.Write(lpi.typeFirst);
                bw.Write(lpi.data.Count);
                foreach (LungPeriod_t period in lpi.data)
                {
                    bw.Write(period.offset);
                    bw.Write(period.length);
                }
            }
            finally
            {
                bw.Close();
            }
        }
        catch (System.Exception e)
        {
            return string.Format("CreateLNGFile() throws exception:{0} at file: {1}", e.Message, source);
        }
        return null;
    }

    /// <summary>
    /// Writes the marked lung sound (output with extension ".wam"): the lung sound with its header and
    /// its sound channel unchanged and its mark channel redrawn from the breathing phases found as in
    /// CreateLNGFile, 32767 while breathing in and 0 while breathing out, so the marks in the sound
    /// match the .lng exactly. Returns null on success, else the error text.
    /// </summary>
    internal static string ModifyLungSoundFiles(string source, string output)
    {
        try
        {
            LPI_t lpi = new LPI_t();
            byte[] wave;
            string error = ReadLungPeriods(source, lpi, out wave);
            if (error != null)
            {
                return error;
            }

            short mark = (short)(lpi.typeFirst == 1 ? short.MaxValue : 0);
            foreach (LungPeriod_t period in lpi.data)
            {
                byte[] bytes = System.BitConverter.GetBytes(mark);
                for (int i = period.offset; i < period.offset + period.length; i++)
                {
                    wave[44 + (i * 4) + 2] = bytes[0];
                    wave[44 + (i * 4) + 3] = bytes[1];
                }
                mark = (short)(mark == 0 ? short.MaxValue : 0);
            }

            System.IO.File.WriteAllBytes(System.IO.Path.ChangeExtension(output, ".wam"), wave);
        }
        catch (System.Exception e)
        {
            return string.Format("ModifyLungSoundFiles() throws exception:{0} at file: {1}", e.Message, source);
        }
        return null;
    }

    /// <summary>
    /// Reads the lung sound into wave and its breathing phases into lpi (see CreateLNGFile). Returns
    /// null when it is a 16-bit stereo wave with at least one change of phase, else the error text.
    /// </summary>
    private static string ReadLungPeriods(string source, LPI_t lpi, out byte[] wave)
    {
        wave = System.IO.File.ReadAllBytes(source);

        if ((wave.Length < 44)
            || (System.Text.Encoding.ASCII.GetString(wave, 0, 4) != "RIFF")
            || (System.Text.Encoding.ASCII.GetString(wave, 8, 8) != "WAVEfmt ")
            || (System.BitConverter.ToInt16(wave, 20) != 1)
            || (System.BitConverter.ToInt16(wave, 22) != 2)
            || (System.BitConverter.ToInt16(wave, 34) != 16)
            || (System.Text.Encoding.ASCII.GetString(wave, 36, 4) != "data")
            || (System.BitConverter.ToUInt32(wave, 40) > (uint)(wave.Length - 44)))
        {
            return string.Format("Lung sound file has a bad header (a 16-bit stereo wave is expected): {0}", source);
        }

        lpi.nrSamples = (int)(System.BitConverter.ToUInt32(wave, 40) / 4);
        lpi.data.Clear();
        bool breathingIn = false;
        for (int i = 0; i < lpi.nrSamples; i++)
        {
            short mark = System.BitConverter.ToInt16(wave, 44 + (i * 4) + 2);
            bool markedSample = (mark > 100) || (mark < -100);
            if ((i == 0) || (markedSample != breathingIn))
            {
                if (i == 0)
                {
                    lpi.typeFirst = markedSample ? 1 : 0;
                }
                breathingIn = markedSample;
                LungPeriod_t period = new LungPeriod_t();
                period.offset = i;
                lpi.data.Add(period);
            }
            lpi.data[lpi.data.Count - 1].length++;
        }

        if (lpi.data.Count < 2)
        {
            return string.Format("No breathing period found (no change of the breathing mark) in lung sound file: {0}", source);
        }
        return null;
    }
}
