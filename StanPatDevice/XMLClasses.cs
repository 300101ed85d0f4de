/*
 * Container classes with public fields: a named SiteSound collection, a named Group collection,
 * and a SoundLibrary that holds StethoscopeLibrary entries and looks one up by name.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace StanPatDevice
{
    [Serializable]
    public class StethoscopeSites
    {
        public Collection<SiteSound> siteSound;
        public string Name;

        public StethoscopeSites()
        {
            siteSound = new Collection<SiteSound>();
        }
    }

    [Serializable]
    public class StethoscopeLibrary
    {
        public Collection<Group> groups;
        public string Name;
        public StethoscopeLibrary()
        {
            groups = new Collection<Group>();
        }
    }

    public class SoundLibrary
    {
        public Collection<StethoscopeLibrary> stethoscopeLibrary;
        public SoundLibrary(Collection<StethoscopeLibrary> sl)
        {
            // Keeps the caller's collection itself, so later changes to it show up here.
            stethoscopeLibrary = sl;
        }
        public SoundLibrary()
        {
            stethoscopeLibrary = new Collection<StethoscopeLibrary>();
        }
        /// <summary>
        /// Returns the zero-based position of the first entry whose Name equals name by ordinal
        /// comparison, or -1 if the collection is null, empty or has no match. With names A, B, B,
        /// asking for B returns 1.
        /// </summary>
        public int IndexOfName(string name)
        {
            int index = 0;
            if (stethoscopeLibrary != null && stethoscopeLibrary.Count > 0)
            {
                foreach (StethoscopeLibrary sl in stethoscopeLibrary)
                {
                    if (sl.Name == name)
                        return (index);
                    index++;
                }
            }
            return (-1);
        }
    }
}
