/*
 * Holds one cue sound's settings: its short and long file names, current and default volume, and a
 * mute flag, all read and written through plain properties.
 */
using System;

namespace StanPatDevice
{
    [Serializable]
    public class CueSound
    {
        string _longFileName;
        string _fileName;
        int _volume;
        int _defaultVolume;
        bool _mute;

        public CueSound(string longFileName, string fileName)
        {
            _longFileName = longFileName;
            _fileName = fileName;
            _volume = 50;
            _defaultVolume = 50;
            _mute = false;
        }
        /// <summary>
        /// Leaves both names empty and starts the current volume at 0 with a default of 50, while
        /// the two-argument constructor starts both volumes at 50.
        /// </summary>
        public CueSound()
        {
            _longFileName = _fileName = "";
            _volume = 0;
            _defaultVolume = 50;
            _mute = false;
        }
        public string LongFileName
        {
            get { return _longFileName; }
            set { _longFileName = value; }
        }
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public int Volume
        {
            get { return _volume; }
            set { _volume = value; }
        }
        public int DefaultVolume
        {
            get { return _defaultVolume; }
            set { _defaultVolume = value; }
        }
        public bool Mute
        {
            get { return _mute; }
            set { _mute = value; }
        }
    }
}
