/*
 * Models a sound selection. A SiteSound ties an audio file, a volume, a mute flag and a minimum
 * period to a site; Sets and Groups collect these, and a StanPatSelection holds named GroupSets
 * that each wrap one Set. Copy brings an existing selection in line with another by matching
 * GroupSets by name and sounds by SoundID, updating, adding and removing entries in place.
 * DeepCopy builds a separate tree of new objects. A Stethoscope holds Groups and several
 * selections, and the constructor that takes a selection makes SDCardSelection a deep copy of it.
 */
using System;
using System.Collections.ObjectModel;

namespace StanPatDevice
{
    /// <summary>
    /// One sound assigned to a site; SoundID is the key that StanPatSelection.Copy uses to match
    /// sounds between selections.
    /// </summary>
    [Serializable]
    public class SiteSound
    {
        string _longFileName;
        string _fileName;
        string _soundID;
        int _volume;
        int _defaultVolume;
        bool _mute;
        int _minPeriod;

        public SiteC Site;
            
        /// <summary>
        /// Copies every field but shares the same SiteC instance, so renaming Site on the copy also
        /// renames it on the source; Copy and DeepCopy create a new SiteC instead.
        /// </summary>
        public SiteSound(SiteSound siteSound)
        {
            Site = siteSound.Site;
            _longFileName = siteSound._longFileName;
            _fileName = siteSound._fileName;
            _soundID = siteSound._soundID;
            _volume = siteSound._volume;
            _defaultVolume = siteSound._defaultVolume;
            _mute = siteSound._mute;
            _minPeriod = siteSound._minPeriod;
        }

        /// <summary>
        /// Leaves volume, default volume and mute at 0, 0 and false, and sets MinPeriod to -1. The
        /// parameterless constructor instead sets the default volume to 50 and leaves MinPeriod at
        /// 0.
        /// </summary>
        public SiteSound(string name, string longFileName, string fileName, int siteID, string soundID)
        {
            Site = new SiteC();
            Site.Name = name;
            _longFileName = longFileName;
            _fileName = fileName;
            _soundID = soundID;
            Site.SiteID = siteID;
            _minPeriod = -1;
        }
        public SiteSound()
        {
            Site = new SiteC();
            _longFileName = _fileName = _soundID = "";
            _volume = 0;
            _defaultVolume = 50;
            _mute = false;
        }
        public int MinPeriod
        {
            get { return _minPeriod; }
            set { _minPeriod = value; }
        }
        /// <summary>
        /// Reads a number from a second extension in LongFileName. For "beat.12.wav", dropping the
        /// outer extension leaves "beat.12", whose extension ".12" parses to 12. "beat.x.wav"
        /// returns -1 because "x" is not an integer, and "beat.wav" returns -2 because no inner
        /// extension is left.
        /// </summary>
        public int ECGFileLength
        {
            get
            {
                string no_ext = System.IO.Path.GetFileNameWithoutExtension(_longFileName);
                string ext = System.IO.Path.GetExtension(no_ext);
                if (ext.Length > 0)
                {
                    int minPeriod;
                    if (int.TryParse(ext.Substring(1), out minPeriod))
                        return minPeriod;
                    else
                        return -1;
                }
                else
                    return -2;
            }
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
        public string SoundID
        {
            get { return _soundID; }
            set { _soundID = value; }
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

    /// <summary>
    /// SiteID starts at UInt32.MaxValue rather than 0 and Active starts false; DateTime keeps its
    /// default until assigned.
    /// </summary>
    public class ConditionSite
    {
        public string Name;
        public string SiteName;
        public uint SiteID;
        public bool Active;

        public DateTime DateTime;

        public ConditionSite()
        {
            SiteID = UInt32.MaxValue;
            Active = false;
        }
    }

    public class Set
    {
        string _name;
        public Collection<SiteSound> Sites;

        /// <summary>
        /// Copies the SiteSound references into a new collection, so adding or removing entries
        /// later does not touch the caller's collection, though the SiteSound objects themselves
        /// are shared.
        /// </summary>
        public Set(string name, Collection<SiteSound> sites)
        {
            _name = name;
            Sites = new Collection<SiteSound>();
            foreach (SiteSound cs in sites)
                Sites.Add(cs);
        }

        public Set(string name)
        {
            _name = name;
            Sites = new Collection<SiteSound>();
        }
        public Set()
        {
            Sites = new Collection<SiteSound>();
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }

    public class Group
    {
        private string _name;
        public Collection<Set> Sets;
        /// <summary>
        /// As in Set, the list is new but the Set objects in it are shared with the caller.
        /// </summary>
        public Group(string name, Collection<Set> sets)
        {
            _name = name;
            Sets = new Collection<Set>();
            foreach (Set ss in sets)
                Sets.Add(ss);
        }

        public Group(string name)
        {
            Sets = new Collection<Set>();
            _name = name;
        }

        public Group()
        {
            Sets = new Collection<Set>();
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
    public class GroupSet
    {
        private string _name;
        public Set SoundSet;
        /// <summary>
        /// Keeps the caller's Set instance instead of copying it.
        /// </summary>
        public GroupSet(string name, Set soundSet)
        {
            _name = name;
            SoundSet = soundSet;
        }
        /// <summary>
        /// Supplies an empty Set so SoundSet is not null, but leaves Name null.
        /// </summary>
        public GroupSet()
        {
            SoundSet = new Set();
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }

    [Serializable]
    public class StanPatSelection
    {
        public Collection<GroupSet> GroupSets;
        public StanPatSelection()
        {
            GroupSets = new Collection<GroupSet>();
        }
        /// <summary>
        /// Makes this selection match ns in three passes: it updates or adds, then removes
        /// GroupSets that ns lacks, then removes sounds missing from the same-named GroupSet in ns.
        /// Example: this holds group A with sounds 1 and 2, and ns holds A with sounds 2 and 3.
        /// Sound 2 takes ns's file name, volume and mute, sound 3 is added as a new object, and
        /// sound 1 is removed.
        /// </summary>
        public void Copy(StanPatSelection ns)
        {
            foreach (GroupSet s in ns.GroupSets)
            {
                bool groupFound = false;
                foreach (GroupSet os in GroupSets)
                {
                    if (s.Name == os.Name)
                    {
                        foreach (SiteSound ssd in s.SoundSet.Sites)
                        {
                            bool found = false;
                            // Only the first sound with a matching SoundID is updated; if ns
                            // repeats a SoundID, its later entry overwrites the same object again.
                            foreach (SiteSound sso in os.SoundSet.Sites)
                            {
                                // A matched sound takes only FileName, Volume and Mute from ns;
                                // its LongFileName, DefaultVolume, MinPeriod and Site keep their
                                // old values.
                                if (sso.SoundID == ssd.SoundID)
                                {
                                    found = true;
                                    sso.FileName = ssd.FileName;
                                    sso.Volume = ssd.Volume;
                                    sso.Mute = ssd.Mute;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                // Unmatched sounds are added as new SiteSound and SiteC objects,
                                // so added entries share no instances with ns.
                                SiteSound csn = new SiteSound();
                                csn.FileName = ssd.FileName;
                                csn.Volume = ssd.Volume;
                                csn.Mute = ssd.Mute;
                                csn.DefaultVolume = ssd.DefaultVolume;
                                csn.LongFileName = ssd.LongFileName;
                                csn.SoundID = ssd.SoundID;
                                csn.MinPeriod = ssd.MinPeriod;
                                csn.Site = new SiteC();
                                csn.Site.Name = ssd.Site.Name;
                                csn.Site.SiteID = ssd.Site.SiteID;
                                os.SoundSet.Sites.Add(csn);
                            }
                        }
                        groupFound = true;
                        break;
                    }
                }
                // A group missing here is rebuilt whole, using the same field-by-field copy as
                // DeepCopy.
                if (!groupFound)
                {
                    GroupSet gs = new GroupSet();
                    gs.Name = s.Name;
                    gs.SoundSet = new Set();
                    gs.SoundSet.Name = s.SoundSet.Name;
                    foreach (SiteSound ssd in s.SoundSet.Sites)
                    {
                        SiteSound csn = new SiteSound();
                        csn.FileName = ssd.FileName;
                        csn.Volume = ssd.Volume;
                        csn.Mute = ssd.Mute;
                        csn.DefaultVolume = ssd.DefaultVolume;
                        csn.LongFileName = ssd.LongFileName;
                        csn.SoundID = ssd.SoundID;
                        csn.MinPeriod = ssd.MinPeriod;
                        csn.Site = new SiteC();
                        csn.Site.Name = ssd.Site.Name;
                        csn.Site.SiteID = ssd.Site.SiteID;
                        gs.SoundSet.Sites.Add(csn);
                    }
                    GroupSets.Add(gs);
                }
            }
            // Deletions are collected first and applied afterwards, because removing from
            // GroupSets while a foreach enumerates it throws InvalidOperationException.
            Collection<GroupSet> delGroup = new Collection<GroupSet>();
            foreach (GroupSet s in GroupSets)
            {
                bool groupFound = false;
                foreach (GroupSet ss in ns.GroupSets)
                {
                    if (ss.Name == s.Name)
                    {
                        groupFound = true;
                        break;
                    }
                }
                if (!groupFound)
                    delGroup.Add(s);
            }
            foreach (GroupSet s in delGroup)
                GroupSets.Remove(s);
            //delete soundSet
            foreach (GroupSet s in GroupSets)
            {
                // Every GroupSet left after the previous pass has a same-named partner in ns, so
                // this loop stops at the first partner it finds.
                foreach (GroupSet ss in ns.GroupSets)
                {
                    if (ss.Name == s.Name)
                    {
                        // Sounds whose SoundID does not appear in the partner are gathered and
                        // removed after the loop, for the same enumeration reason as above.
                        Collection<SiteSound> delSounds = new Collection<SiteSound>();
                        foreach (SiteSound ssd in s.SoundSet.Sites)
                        {
                            bool soundFound = false;
                            foreach (SiteSound ssso in ss.SoundSet.Sites)
                            {
                                if (ssso.SoundID == ssd.SoundID)
                                {
                                    soundFound = true;
                                    break;
                                }
                            }
                            if (!soundFound)
                                delSounds.Add(ssd);
                        }
                        foreach (SiteSound ssd in delSounds)
                            s.SoundSet.Sites.Remove(ssd);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Builds a new selection whose GroupSets, Sets, SiteSounds and SiteC objects are all new,
        /// so edits to the result leave this selection unchanged. Only Name and SiteID of each
        /// SiteC are carried over.
        /// </summary>
        public StanPatSelection DeepCopy()
        {
            StanPatSelection ss = new StanPatSelection();

            foreach (GroupSet s in GroupSets)
            {
                GroupSet gs = new GroupSet();
                gs.Name = s.Name;
                gs.SoundSet = new Set();
                gs.SoundSet.Name = s.SoundSet.Name;
                foreach (SiteSound ssd in s.SoundSet.Sites)
                {
                    SiteSound csn = new SiteSound();
                    csn.FileName = ssd.FileName;
                    csn.Volume = ssd.Volume;
                    csn.Mute = ssd.Mute;
                    csn.DefaultVolume = ssd.DefaultVolume;
                    csn.LongFileName = ssd.LongFileName;
                    csn.SoundID = ssd.SoundID;
                    csn.MinPeriod = ssd.MinPeriod;
                    csn.Site = new SiteC();
                    csn.Site.Name = ssd.Site.Name;
                    csn.Site.SiteID = ssd.Site.SiteID;
                    gs.SoundSet.Sites.Add(csn);
                }
                ss.GroupSets.Add(gs);
            }
            return (ss);
        }
    }

    [Serializable]
    public class DeviceID
    {
        public string Name;
        public string ID;
        public DeviceID()
        { }
    }

    [Serializable]
    public class StethoscopeSelection
    {
        public StanPatSelection stanPatSelection;
        public string Name;

        public StethoscopeSelection()
        {
            stanPatSelection = new StanPatSelection();
        }
    }
    public class Stethoscope
    {
        string _name;
        public Collection<Group> Groups;
        public StanPatSelection Selection;
        public StanPatSelection SDCardSelection;
        public StanPatSelection WiFiSelection;
        public Collection<SiteSound> SitesNameSound;   //array of user modified sound names and volume
        /// <summary>
        /// Keeps the caller's selection object as Selection but gives SDCardSelection a deep copy,
        /// so the two start equal and then change independently. WiFiSelection stays null, and
        /// Groups and SitesNameSound are new collections holding the caller's objects.
        /// </summary>
        public Stethoscope(string name, Collection<Group> groups, StanPatSelection selection, Collection<SiteSound> sitesNameSound)
        {
            _name = name;
            Groups = new Collection<Group>();
            SitesNameSound = new Collection<SiteSound>();
            foreach (Group set in groups)
                Groups.Add(set);
            Selection = selection;
            SDCardSelection = selection.DeepCopy();
            foreach (SiteSound cs in sitesNameSound)
                SitesNameSound.Add(cs);
        }

        /// <summary>
        /// Sets only Groups and Name; Selection, SDCardSelection, WiFiSelection and SitesNameSound
        /// stay null.
        /// </summary>
        public Stethoscope(string name)
        {
            Groups = new Collection<Group>();
            _name = name;
        }
        /// <summary>
        /// Unlike the other constructors, this one creates every collection and selection empty,
        /// leaving only Name null.
        /// </summary>
        public Stethoscope()
        {
            Groups = new Collection<Group>();
            Selection = new StanPatSelection();
            WiFiSelection = new StanPatSelection();
            SDCardSelection = new StanPatSelection();
            SitesNameSound = new Collection<SiteSound>();
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
