/*
 * Holds one captioned home-page link together with a list of key/URL sub-references. It raises
 * change notifications for itself and for that list, and reads and writes itself as a versioned
 * binary block. A non-blank caption passed to the constructor fixes the caption: the Caption
 * setter then ignores writes, so Copy, Clear and loading all keep it. Changes to the list, or to
 * any item's properties, are raised again as this object's own PropertyChanged with a
 * "HomePageUrlReference.Values" prefix. Save and load use the same field order: item count, items,
 * caption, URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenriNor.Helper;
using RenriNor.Interfaces;
using RenriNor.MassFrontier.CommonInfo.Base;

namespace RenriNor.MassFrontier.CommonInfo.Compound
{
	public class HomePageUrlReference : InfoReferenceValueBase
	{
		private string _caption = string.Empty;
		private string _url = string.Empty;

		private readonly bool _isFixed;

		public bool IsFixed { get { return _isFixed; } }

		/// <summary>
		/// Runs the parameterless constructor first so that References exists. A null or whitespace
		/// caption leaves the instance unfixed, with an empty caption.
		/// </summary>
		public HomePageUrlReference(string fixedCaption)
			: this()
		{
			if (!string.IsNullOrWhiteSpace(fixedCaption))
			{
				_isFixed = true;

				// Assigned to the field because the Caption setter would now ignore it, so no
				// change notification is raised for the fixed caption.
				_caption = fixedCaption;
			}
		}

		public string Caption
		{
			get { return _caption; }
			// On a fixed instance every write is dropped without notice, and an unchanged value
			// raises no notification.
			set
			{
				if (IsFixed) return;

				if (value == _caption) return;
				_caption = value;
				OnPropertyChanged("Caption");
			}
		}
		public string Url
		{
			get { return _url; }
			set
			{
				if (value == _url) return;
				_url = value;
				OnPropertyChanged("Url");
			}
		}

		public IList<UrlReference> References { get; private set; }

		public HomePageUrlReference()
		{
			// The collection reports both membership changes and property changes of its items,
			// and both are forwarded by the two handlers below.
			var references = new ObservableCollectionWithItemNotify<UrlReference>();
			References = references;
			references.CollectionChanged += OnCollectionChanged;
			references.CollectionItemPropertyChanged += CollectionItemPropertyChanged;
		}
		private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			OnPropertyChanged("HomePageUrlReference.Values");
		}
		private void CollectionItemPropertyChanged(object sender, CollectionItemPropertyChangedEventArgs args)
		{
			// For example, a Key change on one item is raised as
			// "HomePageUrlReference.Values.Key".
			OnPropertyChanged(string.Format("HomePageUrlReference.Values.{0}", args.PropertyName));
		}

		protected override void CreateVersion()
		{
			Version = new CaptionedStreamableVersion(1, 0, 0, "HomePageUrlReference");
		}

		/// <summary>
		/// Deep copy: each source item is copied into a new UrlReference, so the two objects share
		/// no items. On a fixed target the caption assignment is ignored and the fixed caption
		/// stays.
		/// </summary>
		public void Copy(HomePageUrlReference source)
		{
			Caption = source.Caption;
			Url = source.Url;

			References.Clear();
			foreach (var sourceReference in source.References)
			{
				var reference = new UrlReference();
				reference.Copy(sourceReference);
				References.Add(reference);
			}
		}
		/// <summary>
		/// On a fixed instance the caption survives, because the setter ignores the empty string.
		/// </summary>
		public void Clear()
		{
			Caption = Url = string.Empty;
			References.Clear();
		}
		/// <summary>
		/// A fixed caption is never blank, so it is left out of the test. Otherwise caption, URL
		/// and every item must all be blank, and an empty list passes.
		/// </summary>
		public bool IsEmpty()
		{
			return IsFixed
				? string.IsNullOrWhiteSpace(Url) && References.All(reference => reference.IsEmpty())
				: string.IsNullOrWhiteSpace(Caption) && string.IsNullOrWhiteSpace(Url) && References.All(reference => reference.IsEmpty());
		}
		/// <summary>
		/// Captions and URLs must match exactly and the lists must have equal counts. Each item's
		/// Key/KeyUrl pair must then occur somewhere in the other list, checked in both directions,
		/// so item order does not matter.
		/// </summary>
		public bool Compare(HomePageUrlReference source)
		{
			if (Caption != source.Caption)
				return false;

			if (Url != source.Url)
				return false;

			if (References.Count != source.References.Count)
				return false;

			foreach (var reference in References)
			{
				if (!source.References.Any(reference1 => reference1.Key == reference.Key && reference1.KeyUrl == reference.KeyUrl))
					return false;
			}
			foreach (var reference in source.References)
			{
				if (!References.Any(reference1 => reference1.Key == reference.Key && reference1.KeyUrl == reference.KeyUrl))
					return false;
			}

			return true;
		}

		public override void SaveToStream(BinaryWriter writer)
		{
			Version.SaveToStream(writer);
			using (new PositionChecker(writer))
			{
				// The count is written first so the loader knows how many items to read before the
				// caption and URL.
				writer.Write(References.Count);
				foreach (var reference in References)
				{
					reference.SaveToStream(writer);
				}

				WriteNullable(Caption, writer);
				WriteNullable(Url, writer);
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

		public override void LoadFromStream(BinaryReader reader)
		{
			CaptionedStreamableVersion version;
			// Only result 0 reads the 1.0.0 layout; any other result reads nothing further here.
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
				var refenencesCount = reader.ReadInt32();
				for (int refenencesID = 0; refenencesID < refenencesCount; refenencesID++)
				{
					var reference = new UrlReference();
					reference.LoadFromStream(reader);
					References.Add(reference);
				}

				// On a fixed instance the stored caption is still read, which keeps the stream
				// aligned, but the setter discards it and the fixed caption remains.
				Caption = ReadStringNullable(reader);
				Url     = ReadStringNullable(reader);
			}
		}
	}
}
