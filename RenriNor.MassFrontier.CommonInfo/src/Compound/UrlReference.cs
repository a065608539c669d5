/*
 * Holds a single key and its URL, raises PropertyChanged on each real change, and streams both
 * strings after a version header in Key, then KeyUrl order.
 */
using System;
using System.IO;
using RenriNor.Helper;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.Compound
{
	public class UrlReference : InfoReferenceValueBase
	{
		/// <summary>
		/// Both fields start as null rather than empty; IsEmpty treats null and whitespace alike.
		/// </summary>
		private string _key;
		private string _keyUrl;

		public string Key
		{
			get { return _key; }
			set
			{
				if (value == _key) return;
				_key = value;
				OnPropertyChanged("Key");
			}
		}
		public string KeyUrl
		{
			get { return _keyUrl; }
			set
			{
				if (value == _keyUrl) return;
				_keyUrl = value;
				OnPropertyChanged("KeyUrl");
			}
		}


		protected override void CreateVersion()
		{
			Version = new CaptionedStreamableVersion(1, 0, 0, "UrlReference");
		}

		public override void SaveToStream(BinaryWriter writer)
		{
			Version.SaveToStream(writer);
			using (new PositionChecker(writer))
			{
				WriteNullable(Key, writer);
				WriteNullable(KeyUrl, writer);
			}
		}
		public override void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion)
		{
			if (Version.Equals(requiredVersion))
			{
				SaveToStream(writer);
				return;
			}
			throw new ArgumentException(string.Format("Streaming to version {0} is not supported.", requiredVersion));
		}

		/// <summary>
		/// Only result 0 reads the 1.0.0 layout, and any other result leaves both strings as they
		/// were.
		/// </summary>
		public override void LoadFromStream(BinaryReader reader)
		{
			CaptionedStreamableVersion version;
			int versionResult = Version.CheckStreamVersion(reader, out version);
			switch (versionResult)
			{
				case 0:
					LoadFromStream_1_0_0(reader);
					break;
			}
		}
		private void LoadFromStream_1_0_0(BinaryReader reader)
		{
			using (new PositionChecker(reader, true))
			{
				Key    = ReadStringNullable(reader);
				KeyUrl = ReadStringNullable(reader);
			}
		}

		/// <summary>
		/// Empty only when both strings are null, empty or whitespace. HomePageUrlReference.IsEmpty
		/// relies on this for every item in its list.
		/// </summary>
		public bool IsEmpty()
		{
			return string.IsNullOrWhiteSpace(Key) && string.IsNullOrWhiteSpace(KeyUrl);
		}
		/// <summary>
		/// Copies only the two strings, and an event fires only for a value that differs.
		/// </summary>
		public void Copy(UrlReference sourceReference)
		{
			Key    = sourceReference.Key;
			KeyUrl = sourceReference.KeyUrl;
		}
	}
}
