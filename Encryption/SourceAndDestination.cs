/*
 * Carries two file paths and five boolean options as public fields, without any behavior.
 */
namespace Encryption
{
    public class SourceAndDestination
    {
        /// <summary>
        /// Both paths start as null and all flags as false until a caller assigns them.
        /// </summary>
        public string SourceFile;
        public string DestinationFile;
        public bool generatePulse;
        public bool generateLung;
        public bool keepLung;
        public bool saveWEV;
        public bool generateMHG;
    }
}
