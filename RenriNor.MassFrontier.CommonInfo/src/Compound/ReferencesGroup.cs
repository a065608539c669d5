/*
 * Groups fourteen fixed-caption home-page references with a list of optional ones, and applies
 * copy, clear, emptiness, merge and binary streaming to all of them as one unit. The constructor
 * creates each fixed entry with its caption and subscribes to its PropertyChanged, while
 * membership and item changes of the optional list go to separate handlers. Fixed entries are
 * never replaced, only copied into, cleared or loaded in place, so their captions and
 * subscriptions last for the object's lifetime. The stream holds the fixed entries in declaration
 * order followed by a counted optional list, and loading must read them in exactly that order.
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
	public sealed class ReferencesGroup : CommonInfoGroup
	{
		/// <summary>
		/// Fixed entries can only be assigned inside the class and are set once in the constructor.
		/// Each is created with a non-blank caption, so its caption cannot be changed.
		/// </summary>
		public HomePageUrlReference DrugBank { get; private set; }
		public HomePageUrlReference ChEBI { get; private set; }
		public HomePageUrlReference ChEMBL { get; private set; }
		public HomePageUrlReference ChemIdPlus { get; private set; }
		public HomePageUrlReference ChemSpider { get; private set; }
		public HomePageUrlReference ValvoviaScientific { get; private set; }
		public HomePageUrlReference HMDb { get; private set; }
		public HomePageUrlReference KEGG { get; private set; }
		public HomePageUrlReference LipidMAPS { get; private set; }
		public HomePageUrlReference MMCD { get; private set; }
		public HomePageUrlReference MetaboLights { get; private set; }
		public HomePageUrlReference PubChem { get; private set; }
		public HomePageUrlReference WebBook { get; private set; }
		public HomePageUrlReference Wikipedia { get; private set; }

		/// <summary>
		/// Items created here by Copy and by loading use the parameterless constructor, so unlike
		/// the fixed entries their captions stay editable.
		/// </summary>
		public IList<HomePageUrlReference> OptionalReferences { get; private set; }

		/// <summary>
		/// Returns a new list on each call: the fourteen fixed entries in declaration order,
		/// followed by every optional reference in its current order.
		/// </summary>
		public IEnumerable<HomePageUrlReference> AllFixedReferences
		{
			get
			{
				var references = new List<HomePageUrlReference>
				{
					DrugBank,
					ChEBI,
					ChEMBL,
					ChemIdPlus,
					ChemSpider,
					ValvoviaScientific,
					HMDb,
					KEGG,
					LipidMAPS,
					MMCD,
					MetaboLights,
					PubChem,
					WebBook,
					Wikipedia
				};
				references.AddRange(OptionalReferences);
				return references;
			}
		}

		public ReferencesGroup()
		{
			DrugBank         = new HomePageUrlReference("DrugBank");
			ChEBI            = new HomePageUrlReference("ChEBI");
			ChEMBL           = new HomePageUrlReference("ChEMBL");
			ChemIdPlus       = new HomePageUrlReference("ChemIDPlus");
			ChemSpider       = new HomePageUrlReference("ChemSpider");
			ValvoviaScientific = new HomePageUrlReference("ValvoviaScientific");
			HMDb             = new HomePageUrlReference("HMDb");
			KEGG             = new HomePageUrlReference("KEGG");
			LipidMAPS        = new HomePageUrlReference("LIPID MAPS");
			MMCD             = new HomePageUrlReference("MMCD");
			MetaboLights     = new HomePageUrlReference("MetaboLights");
			PubChem          = new HomePageUrlReference("PubChem");
			WebBook          = new HomePageUrlReference("WebBook");
			Wikipedia        = new HomePageUrlReference("Wikipedia");

			// Adding, removing or editing an optional reference is reported through these two
			// handlers, while the fixed entries are subscribed one by one below.
			var optionalReferences = new ObservableCollectionWithItemNotify<HomePageUrlReference>();
			OptionalReferences = optionalReferences;

			optionalReferences.CollectionChanged += CollectionPropertyCountChanged;
			optionalReferences.CollectionItemPropertyChanged += CollectionPropertyItemsValueChanged;

			// propagate value changed event
			DrugBank.PropertyChanged += ValuePropertyChanged;
			ChEBI.PropertyChanged += ValuePropertyChanged;
			ChEMBL.PropertyChanged += ValuePropertyChanged;
			ChemIdPlus.PropertyChanged += ValuePropertyChanged;
			ChemSpider.PropertyChanged += ValuePropertyChanged;
			ValvoviaScientific.PropertyChanged += ValuePropertyChanged;
			HMDb.PropertyChanged += ValuePropertyChanged;
			KEGG.PropertyChanged += ValuePropertyChanged;
			LipidMAPS.PropertyChanged += ValuePropertyChanged;
			MMCD.PropertyChanged += ValuePropertyChanged;
			MetaboLights.PropertyChanged += ValuePropertyChanged;
			PubChem.PropertyChanged += ValuePropertyChanged;
			WebBook.PropertyChanged += ValuePropertyChanged;
			Wikipedia.PropertyChanged += ValuePropertyChanged;
		}
		protected override void CreateVersion()
		{
			Version = new CaptionedStreamableVersion(1, 0, 0, "ReferencesGroup");
		}

		/// <summary>
		/// True only when every fixed entry and every optional reference is empty. Fixed captions
		/// are ignored by HomePageUrlReference.IsEmpty, and an empty optional list adds no
		/// condition.
		/// </summary>
		public override bool IsEmpty
		{
			get
			{
				return
					DrugBank.IsEmpty()       &&
					ChEBI.IsEmpty()          &&
					ChEMBL.IsEmpty()         &&
					ChemIdPlus.IsEmpty()     &&
					ChemSpider.IsEmpty()     &&
					ValvoviaScientific.IsEmpty()     &&
					HMDb.IsEmpty()           &&
					KEGG.IsEmpty()           &&
					LipidMAPS.IsEmpty()      &&
					MMCD.IsEmpty()           &&
					MetaboLights.IsEmpty()   &&
					PubChem.IsEmpty()        &&
					WebBook.IsEmpty()        &&
					Wikipedia.IsEmpty()      &&
					OptionalReferences.All(reference => reference.IsEmpty());
			}
		}
		/// <summary>
		/// Fixed entries are copied in place, keeping their own captions and event subscriptions.
		/// Optional references are rebuilt as new deep copies, so the two groups share no
		/// instances.
		/// </summary>
		public override void Copy(CommonInfoGroup source)
		{
			var castedSource = CheckArgumentTypeAndCast<ReferencesGroup>(source);

			DrugBank.Copy(castedSource.DrugBank);
			ChEBI.Copy(castedSource.ChEBI);
			ChEMBL.Copy(castedSource.ChEMBL);
			ChemIdPlus.Copy(castedSource.ChemIdPlus);
			ChemSpider.Copy(castedSource.ChemSpider);
			ValvoviaScientific.Copy(castedSource.ValvoviaScientific);
			HMDb.Copy(castedSource.HMDb);
			KEGG.Copy(castedSource.KEGG);
			LipidMAPS.Copy(castedSource.LipidMAPS);
			MMCD.Copy(castedSource.MMCD);
			MetaboLights.Copy(castedSource.MetaboLights);
			PubChem.Copy(castedSource.PubChem);
			WebBook.Copy(castedSource.WebBook);
			Wikipedia.Copy(castedSource.Wikipedia);

			OptionalReferences.Clear();
			foreach (var homePageUrlReference in castedSource.OptionalReferences)
			{
				var newReference = new HomePageUrlReference();
				newReference.Copy(homePageUrlReference);
				OptionalReferences.Add(newReference);
			}
		}

		public override void Clear()
		{
			DrugBank.Clear();
			ChEBI.Clear();
			ChEMBL.Clear();
			ChemIdPlus.Clear();
			ChemSpider.Clear();
			ValvoviaScientific.Clear();
			HMDb.Clear();
			KEGG.Clear();
			LipidMAPS.Clear();
			MMCD.Clear();
			MetaboLights.Clear();
			PubChem.Clear();
			WebBook.Clear();
			Wikipedia.Clear();
			OptionalReferences.Clear();
		}

		/// <summary>
		/// Keeps only the information both groups agree on. A fixed entry whose caption, URL or
		/// sub-references differ from the source's counterpart is cleared, and an optional
		/// reference with no equal counterpart in the source is removed. Optional references found
		/// only in the source are not added.
		/// </summary>
		public override void MergeInfo(CommonInfoGroup source)
		{
			var castedSource = CheckArgumentTypeAndCast<ReferencesGroup>(source);

			if (!DrugBank.Compare(castedSource.DrugBank))
				DrugBank.Clear();
			if (!ChEBI.Compare(castedSource.ChEBI))
				ChEBI.Clear();
			if (!ChEMBL.Compare(castedSource.ChEMBL))
				ChEMBL.Clear();
			if (!ChemIdPlus.Compare(castedSource.ChemIdPlus))
				ChemIdPlus.Clear();
			if (!ChemSpider.Compare(castedSource.ChemSpider))
				ChemSpider.Clear();
			if (!ValvoviaScientific.Compare(castedSource.ValvoviaScientific))
				ValvoviaScientific.Clear();
			if (!HMDb.Compare(castedSource.HMDb))
				HMDb.Clear();
			if (!KEGG.Compare(castedSource.KEGG))
				KEGG.Clear();
			if (!LipidMAPS.Compare(castedSource.LipidMAPS))
				LipidMAPS.Clear();
			if (!MMCD.Compare(castedSource.MMCD))
				MMCD.Clear();
			if (!MetaboLights.Compare(castedSource.MetaboLights))
				MetaboLights.Clear();
			if (!PubChem.Compare(castedSource.PubChem))
				PubChem.Clear();
			if (!WebBook.Compare(castedSource.WebBook))
				WebBook.Clear();
			if (!Wikipedia.Compare(castedSource.Wikipedia))
				Wikipedia.Clear();

			// Collected with ToList first so that the removals below do not change
			// OptionalReferences while Where is still enumerating it. Example: local [A, B] and
			// source [B', C], where B.Compare(B') is true, so A is removed, B stays and C is not
			// added.
			var mergedReferences = OptionalReferences.Where(reference => !castedSource.OptionalReferences.Any(reference.Compare)).ToList();
			foreach (var mergedReference in mergedReferences)
			{
				OptionalReferences.Remove(mergedReference);
			}

		}

		/// <summary>
		/// Writes the version header, then, inside the PositionChecker scope, the fourteen fixed
		/// entries in declaration order, an Int32 count and each optional reference. Reordering any
		/// call here breaks reading unless LoadFromStream_1_0_0 changes in the same way.
		/// </summary>
		public override void SaveToStream(BinaryWriter writer)
		{
			Version.SaveToStream(writer);
			using (new PositionChecker(writer))
			{
				DrugBank.SaveToStream(writer);
				ChEBI.SaveToStream(writer);
				ChEMBL.SaveToStream(writer);
				ChemIdPlus.SaveToStream(writer);
				ChemSpider.SaveToStream(writer);
				ValvoviaScientific.SaveToStream(writer);
				HMDb.SaveToStream(writer);
				KEGG.SaveToStream(writer);
				LipidMAPS.SaveToStream(writer);
				MMCD.SaveToStream(writer);
				MetaboLights.SaveToStream(writer);
				PubChem.SaveToStream(writer);
				WebBook.SaveToStream(writer);
				Wikipedia.SaveToStream(writer);

				writer.Write(OptionalReferences.Count);
				foreach (var reference in OptionalReferences)
				{
					reference.SaveToStream(writer);
				}
			}
		}
		/// <summary>
		/// Only the current version can be written; any other requested version throws
		/// ArgumentException.
		/// </summary>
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
			var versionResult = Version.CheckStreamVersion(reader, out version);
			switch (versionResult)
			{
				case 0:
					LoadFromStream_1_0_0(reader);
					break;
			}
		}

		/// <summary>
		/// Loads into the existing fixed instances, so their fixed captions and event subscriptions
		/// survive. Each optional reference is read into a new unfixed instance and appended to the
		/// list after the count is read.
		/// </summary>
		private void LoadFromStream_1_0_0(BinaryReader reader)
		{
			using (new PositionChecker(reader, true))
			{
				DrugBank.LoadFromStream(reader);
				ChEBI.LoadFromStream(reader);
				ChEMBL.LoadFromStream(reader);
				ChemIdPlus.LoadFromStream(reader);
				ChemSpider.LoadFromStream(reader);
				ValvoviaScientific.LoadFromStream(reader);
				HMDb.LoadFromStream(reader);
				KEGG.LoadFromStream(reader);
				LipidMAPS.LoadFromStream(reader);
				MMCD.LoadFromStream(reader);
				MetaboLights.LoadFromStream(reader);
				PubChem.LoadFromStream(reader);
				WebBook.LoadFromStream(reader);
				Wikipedia.LoadFromStream(reader);

				var optionalReferencesCount = reader.ReadInt32();
				for (int optionalReferenceID = 0; optionalReferenceID < optionalReferencesCount; optionalReferenceID++)
				{
					var reference = new HomePageUrlReference();
					reference.LoadFromStream(reader);
					OptionalReferences.Add(reference);
				}
			}
		}
	}
}
