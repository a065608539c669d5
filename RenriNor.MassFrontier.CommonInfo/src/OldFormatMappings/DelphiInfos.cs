/*
 * Holds an ordered list of groups, each with a name and caption, along with a format version, and
 * reads them back from a binary stream. Groups are created through AddGroup or while loading, each
 * given this container as its owner. Lookups scan the list in order, compare case-insensitively
 * with the invariant culture, and return the first match or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RenriNor.Helper;
using RenriNor.Interfaces;

namespace RenriNor.MassFrontier.CommonInfo.OldFormatMappings
{
	public class DelphiInfos
	{
		private const int MSParCurMainVer = 1;
		private const int MSParCurSecVer = 0;
		private const int MSParCurPatch = 0;
		private const string MSParMagicHeader = "RenriNor Info Parameters";


		private readonly List<DelphiInfoGroup> _groups;

		public DelphiInfos()
		{
			this._groups = new List<DelphiInfoGroup>();
			this.Version = new CaptionedStreamableVersion(MSParCurMainVer, MSParCurSecVer, MSParCurPatch, MSParMagicHeader);
		}

		public CaptionedStreamableVersion Version { get; protected set; }

		public void Clear()
		{
			_groups.Clear();
			Version = new CaptionedStreamableVersion(MSParCurMainVer, MSParCurSecVer, MSParCurPatch, MSParMagicHeader);
		}

		public void Copy(DelphiInfos prms)
		{
			Clear();
			// Set after Clear, because Clear resets Version to the current format constants.
			Version = prms.Version;
			foreach (DelphiInfoGroup g in prms._groups)
			{
				DelphiInfoGroup new_g = AddGroup(g.Name, g.Caption);
				if (new_g != null)
					new_g.Copy(g);
			}
		}


		public bool IsEmpty
		{
			get {
				return Count == 0; }
		}

		public int Count
		{
			get { return _groups.Count; }
		}


		public IEnumerable<DelphiInfoGroup> Groups
		{
			get
			{
				return _groups;
			}
		}

		//
		// member access methods

		public DelphiInfoGroup this[int i]
		{
			get
			{
				return _groups[i];
			}
		}

		//
		// read/write methods

		public DelphiInfoGroup AddGroup(string name, string caption)
		{
			DelphiInfoGroup n = new DelphiInfoGroup(this, name, caption);
			_groups.Add(n);
			return n;
		}

		public DelphiInfoGroup FindGroup(string key, bool byName = true) 
		{
			for (int i = 0; i < Count; i++)
			{
				DelphiInfoGroup g = this[i];
				// byName picks whether the key is matched against Name or Caption; with duplicate
				// keys, the earliest group wins.
				if ((byName && (String.Compare(key, g.Name, StringComparison.InvariantCultureIgnoreCase) == 0)) ||
					(!byName && (String.Compare(key, g.Caption, StringComparison.InvariantCultureIgnoreCase) == 0)))
					return g;
			}
			return null;
		}

		public DelphiInfoValue FindValue(string groupName, string valueName, bool byName = true) 
		{
			DelphiInfoGroup g = FindGroup(groupName, byName);
			return g != null ? g.FindValue(valueName, byName) : null;
		}
		

		public void LoadFromStream(BinaryReader reader)
		{
		    CaptionedStreamableVersion streamVer;
		    // Only a zero result is accepted; any other result throws before Clear, so the
		    // existing groups stay untouched.
		    if (Version.CheckStreamVersion(reader, out streamVer) == 0)
		    {
		        Clear();
		        // A zero or negative count leaves the list empty.
		        int cnt = reader.ReadInt32();
		        for (int i = 0; i < cnt; i++)
		        {
		            // Empty name and caption are placeholders that the group's own LoadFromStream
		            // is expected to fill.
		            DelphiInfoGroup g = new DelphiInfoGroup(this, "", "");
		            g.LoadFromStream(reader);
		            _groups.Add(g);
		        }
		    }
		    else
		    {
		        throw new NotSupportedException("Unsupported data version: " + streamVer);
		    }
		}
	}
}
