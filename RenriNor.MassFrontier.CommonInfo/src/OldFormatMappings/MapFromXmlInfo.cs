/*
 * Converts legacy binary-stored XML metadata into the current compound, spectral tree and spectrum
 * info objects. The Load methods read a versioned string block from a BinaryReader through
 * LoadXmlString and pass the text to the matching ReMap method. That method deserializes it with
 * the Xml*MetaData types and copies each value whose Specified flag is set onto the target. Values
 * that are not present leave the target unchanged. Lists such as synonyms, references, curators
 * and additional info are appended to rather than replaced. Compound data that is not in a
 * recognized XML block falls back to the Delphi-format reader.
 */
using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Common;
using RenriNor.MassFrontier.CommonInfo.Compound;
using RenriNor.MassFrontier.CommonInfo.SpectralTree;
using RenriNor.MassFrontier.XmlMetaData;
using System;
using System.Collections.Generic;
using System.IO;

namespace RenriNor.MassFrontier.CommonInfo.OldFormatMappings
{
  public static class MapFromXmlInfo
  {
    /// <summary>
    /// Tries the XML form first with exceptions turned off. An empty string means the version was
    /// not recognized or the stored text was empty. In that case the stream is rewound to its
    /// starting position and the same bytes are parsed as the Delphi format. Without the rewind,
    /// the Delphi reader would start after whatever the version check had already consumed.
    /// </summary>
    public static void LoadXmlCompoundInfo(this CompoundCommonInfo result, BinaryReader reader)
    {
      var oldPos = reader.BaseStream.Position;
      var str = LoadXmlString(reader, false);
      if (string.IsNullOrEmpty(str))
      {
        reader.BaseStream.Position = oldPos;
        MapFromDelphiInfo.LoadDelphiCompoundInfo(result, reader);
      }
      else
        ReMapCompoundInfo(result, str);
    }

    /// <summary>
    /// No fallback here: a block with an unrecognized version throws InvalidProgramException from
    /// LoadXmlString.
    /// </summary>
    public static void LoadXmlSpectralTreeInfo(this MSSpectralTreeCommonInfo result, BinaryReader reader)
    {
      var stringFromBinaryReader = LoadXmlString(reader);
      ReMapSpectralTreeInfo(result, stringFromBinaryReader);
    }
    /// <summary>
    /// Not an extension method. The four out values carry data that ReMapSpectrumInfo returns to
    /// the caller instead of storing on the spectrum info object.
    /// </summary>
    public static void LoadXmlSpectrumInfo(MSSpectrumCommonInfo result, BinaryReader reader, 
      out IonActivations ia, out Analyzer analyzer, out int? scanNumber, out int? parentScanNumber)
    {
      var stringFromBinaryReader = LoadXmlString(reader);
      ReMapSpectrumInfo(result, stringFromBinaryReader, out ia, out analyzer, out scanNumber, out parentScanNumber);
    }

    /// <summary>
    /// Compound and systematic names are always overwritten, so Names.CompoundName and
    /// Names.SystematicName must be non-null in the metadata or this throws. The four identifiers
    /// are copied only when flagged as specified, so earlier values on result survive otherwise.
    /// The fixed database references are filled in place into result's existing reference objects.
    /// </summary>
    public static void ReMapCompoundInfo(this CompoundCommonInfo result, string oldInfosString)
    {
      var metaData = XmlCompoundMetaData.Deserialize(oldInfosString);
      result.Names.CompoundName = metaData.Names.CompoundName.Name;
      result.Names.SystematicName = metaData.Names.SystematicName.Name;
      if (metaData.IdNumbers.CASSpecified)
        result.Identifiers.CAS = metaData.IdNumbers.CAS;
      if (metaData.IdNumbers.InChISpecified)
        result.Identifiers.InChI = metaData.IdNumbers.InChI;
      if (metaData.IdNumbers.InChIKeySpecified)
        result.Identifiers.InChIKey = metaData.IdNumbers.InChIKey;
      if (metaData.IdNumbers.SMILESSpecified)
        result.Identifiers.SMILES = metaData.IdNumbers.SMILES;
      FillUrlReference(result.References.ChEBI, metaData.IdNumbers.FixedIdNumbers.ChEBI);
      FillUrlReference(result.References.ChEMBL, metaData.IdNumbers.FixedIdNumbers.ChEMBL);
      FillUrlReference(result.References.ChemIdPlus, metaData.IdNumbers.FixedIdNumbers.ChemIdPlus);
      FillUrlReference(result.References.ChemSpider, metaData.IdNumbers.FixedIdNumbers.ChemSpider);
      FillUrlReference(result.References.DrugBank, metaData.IdNumbers.FixedIdNumbers.DrugBank);
      FillUrlReference(result.References.ValvoviaScientific, metaData.IdNumbers.FixedIdNumbers.ValvoviaScientific);
      FillUrlReference(result.References.HMDb, metaData.IdNumbers.FixedIdNumbers.HMDb);
      FillUrlReference(result.References.KEGG, metaData.IdNumbers.FixedIdNumbers.KEGG);
      FillUrlReference(result.References.LipidMAPS, metaData.IdNumbers.FixedIdNumbers.LipidMAPS);
      FillUrlReference(result.References.MMCD, metaData.IdNumbers.FixedIdNumbers.MMCD);
      FillUrlReference(result.References.MetaboLights, metaData.IdNumbers.FixedIdNumbers.MetaboLights);
      FillUrlReference(result.References.PubChem, metaData.IdNumbers.FixedIdNumbers.PubChem);
      FillUrlReference(result.References.WebBook, metaData.IdNumbers.FixedIdNumbers.WebBook);
      FillUrlReference(result.References.Wikipedia, metaData.IdNumbers.FixedIdNumbers.Wikipedia);
    

      // Each optional identifier becomes a new HomePageUrlReference appended to
      // OptionalReferences, so mapping the same text twice onto one result adds the entries twice.
      foreach (var list in metaData.IdNumbers.OptionalIdNumbers)
      {
        var metadata = new HomePageUrlReference();
        FillUrlReference(metadata, list);
        result.References.OptionalReferences.Add(metadata);
      }
 
      // Synonyms are appended by name only, so any other SynonymInfoItem fields keep their
      // defaults.
      foreach (var synonym in metaData.Names.SynonymList)
      {
        result.Synonyms.Values.Add(new SynonymInfoItem() { Synonym = synonym.Name});
      }
    }

    /// <summary>
    /// Maps each group of the tree metadata field by field. A field is written only when its
    /// Specified flag is set, leaving result's current value otherwise. Curators and additional
    /// info are appended through the shared helpers.
    /// </summary>
    public static void ReMapSpectralTreeInfo(this MSSpectralTreeCommonInfo result, string oldInfosString)
    {
      var metaData = XmlTreeMetaData.Deserialize(oldInfosString);
      //ChromatographicData
      if (metaData.ChromatographicData.ColumnParametersSpecified)
        result.ChromatographicData.ColumnParameters = metaData.ChromatographicData.ColumnParameters;
      if (metaData.ChromatographicData.FileNameSpecified)
        result.ChromatographicData.FileName = metaData.ChromatographicData.FileName;
      // FlowRateSpecified gates both the amount here and the unit below, so the two are set
      // together. Temperature and Concentration follow the same amount-and-unit pattern.
      if (metaData.ChromatographicData.FlowRateSpecified)
        result.ChromatographicData.FlowAmout = metaData.ChromatographicData.FlowRate.Amount;
      if (metaData.ChromatographicData.FlowGradientSpecified)
        result.ChromatographicData.FlowRateGradient = metaData.ChromatographicData.FlowGradient;
      if (metaData.ChromatographicData.FlowRateSpecified)
        result.ChromatographicData.FlowUnit = metaData.ChromatographicData.FlowRate.Units;
      if (metaData.ChromatographicData.MaxIntegratedIntensitySpecified)
        result.ChromatographicData.MaxIntegratedIntensity = metaData.ChromatographicData.MaxIntegratedIntensity;
      if (metaData.ChromatographicData.MobilePhaseSpecified)
        result.ChromatographicData.MobilePhase = metaData.ChromatographicData.MobilePhase;
      if (metaData.ChromatographicData.RISpecified)
        result.ChromatographicData.Ri = metaData.ChromatographicData.RI;
      if (metaData.ChromatographicData.RIDescriptionSpecified)
        result.ChromatographicData.RiDescription = metaData.ChromatographicData.RIDescription;
      if (metaData.ChromatographicData.RTSpecified)
        result.ChromatographicData.Rt = metaData.ChromatographicData.RT;
      if (metaData.ChromatographicData.SolventASpecified)
        result.ChromatographicData.SolventA = metaData.ChromatographicData.SolventA;
      if (metaData.ChromatographicData.SolventBSpecified)
        result.ChromatographicData.SolventB = metaData.ChromatographicData.SolventB;
      if (metaData.ChromatographicData.TemperatureSpecified)
        result.ChromatographicData.TemperatureAmout =
          metaData.ChromatographicData.Temperature.Amount;
      if (metaData.ChromatographicData.TemperatureSpecified)
        result.ChromatographicData.TemperatureUnit =
          metaData.ChromatographicData.Temperature.Units;
      //ContributorsGroup
      if (metaData.Contributors.Contributor.AcquisitionDateSpecified)
        result.Contributor.AcquisitionDate = metaData.Contributors.Contributor.AcquisitionDateValue;
      if (metaData.Contributors.Contributor.AddressSpecified)
        result.Contributor.Address = metaData.Contributors.Contributor.Address;
      if (metaData.Contributors.Contributor.EMailSpecified)
        result.Contributor.Email = metaData.Contributors.Contributor.EMail;
      if (metaData.Contributors.Contributor.InstituteSpecified)
        result.Contributor.Institute = metaData.Contributors.Contributor.Institute;
      if (metaData.Contributors.Contributor.OperatorSpecified)
        result.Contributor.Operator = metaData.Contributors.Contributor.Operator;
      if (metaData.Contributors.Contributor.ShortCutSpecified)
        result.Contributor.ShortCut = metaData.Contributors.Contributor.ShortCut;
      if (metaData.Contributors.Contributor.HyperlinkSpecified)
        result.Contributor.Url = metaData.Contributors.Contributor.Hyperlink;
      //CuratorGroup
      MapCurators(result.Curator, metaData.Contributors.Curators);
      //InstrumentGroup
      if (metaData.Instrument.InletSpecified)
        result.InstrumentInfo.Inlet = metaData.Instrument.Inlet.Id;
      if (metaData.Instrument.InstrumentNameSpecified)
        result.InstrumentInfo.InstrumentName = metaData.Instrument.InstrumentName;
      // The stored Id is cast directly to IonizationMethod, so an id with no matching enum member
      // is kept as an unnamed enum value rather than rejected. Inlet above likewise keeps only the
      // Id.
      if (metaData.Instrument.IonizationMethodSpecified)
        result.InstrumentInfo.IonizationMethod = (IonizationMethod)metaData.Instrument.IonizationMethod.Id;
      //SampleGroup
      if (metaData.Sample.BufferSpecified)
        result.SampleInfo.Buffer = metaData.Sample.Buffer;
      if (metaData.Sample.CompoundSourceSpecified)
        result.SampleInfo.CompoundSource = metaData.Sample.CompoundSource;
      if (metaData.Sample.ConcentrationSpecified)
        result.SampleInfo.ConcentrationAmout = metaData.Sample.Concentration.Amount;
      if (metaData.Sample.ConcentrationSpecified)
        result.SampleInfo.ConcentrationUnit = metaData.Sample.Concentration.Units;
      if (metaData.Sample.pHSpecified)
        result.SampleInfo.PH = metaData.Sample.pH;
      if (metaData.Sample.SolventSpecified)
        result.SampleInfo.Solvent = metaData.Sample.Solvent;
      //SoftwareGroup
      if (metaData.Software.AcquisitionSpecified)
        result.SoftwareInfo.Acquisition = metaData.Software.Acquisition;
      if (metaData.Software.ProcessingSpecified)
        result.SoftwareInfo.Processing = metaData.Software.Processing;
      //AdditionalInfoGroup
      MapAdditionaInfo(result.AdditionalInfo, metaData.AdditionalInfos);
    }

    /// <summary>
    /// Fills the file, scan, MS/MS and additional info on result, and returns ion activations,
    /// analyzer and scan numbers through out parameters. Every out value is assigned on every path,
    /// with defaults when the metadata does not specify it.
    /// </summary>
    public static void ReMapSpectrumInfo(this MSSpectrumCommonInfo result, string oldInfosString,
      out IonActivations ia, out Analyzer analyzer, out int? scanNumber, out int? parentScanNumber)
    {
      var metaData = XmlSpectrumMetaData.Deserialize(oldInfosString);
      //SpectrumFileInfoGroup
      if (metaData.FileInfo.AcquisitionDateSpecified)
        result.FileInfo.AcquisitionDate = metaData.FileInfo.AcquisitionDateValue;
      if (metaData.FileInfo.CreationDateSpecified)
        result.FileInfo.CreationDate = metaData.FileInfo.CreationDateValue;
      if (metaData.FileInfo.CreatorIdSpecified)
        result.FileInfo.CreatorId = metaData.FileInfo.CreatorId;
      if (metaData.FileInfo.InstrumentMethodFileNameSpecified)
        result.FileInfo.InstrumentMethodFileName = metaData.FileInfo.InstrumentMethodFileName;
      if (metaData.FileInfo.RawFileNameSpecified)
        result.FileInfo.RawFileName = metaData.FileInfo.RawFileName;
      if (metaData.FileInfo.VersionNumberSpecified)
        result.FileInfo.VersionNumber = metaData.FileInfo.VersionNumber;
      //ScanInfoGroup
      if (metaData.ScanInfo.FilterSpecified)
        result.ScanInfo.Filter = metaData.ScanInfo.Filter;
      if (metaData.ScanInfo.BackGdSubtractedSpecified)
        result.ScanInfo.BackgroundSubtracted = metaData.ScanInfo.BackGdSubtractedValue;
      if (metaData.ScanInfo.RTSpecified)
        result.ScanInfo.Rt = metaData.ScanInfo.RT;
      if (metaData.ScanInfo.TICSpecified)
        result.ScanInfo.Tic = metaData.ScanInfo.TIC;
      //MSMSInfoGroup
      if (metaData.MsMsInfo.CollisionGasSpecified)
        result.MsMsInfo.ColisionGas = metaData.MsMsInfo.CollisionGas;
      if (metaData.MsMsInfo.CollisionGasPressureSpecified)
        result.MsMsInfo.ColisionGasPressureAmout = metaData.MsMsInfo.CollisionGasPressure.Amount;
      if (metaData.MsMsInfo.CollisionGasPressureSpecified)
        result.MsMsInfo.ColisionGasPressureUnits = metaData.MsMsInfo.CollisionGasPressure.Units;
      if (metaData.MsMsInfo.WidebandActivationSpecified)
        result.MsMsInfo.WidebandActivation = metaData.MsMsInfo.WidebandActivationValue;
      // ia is always a new list, empty when the metadata holds no ion activations.
      ia = new IonActivations();
      foreach (var ionActivation in metaData.MsMsInfo.IonActivations)
      {
        // A stored kind Id of 5 is rewritten to 0 before the cast, so both produce the same
        // IonActivation value. The change is made on the deserialized metadata object only.
        if (ionActivation.Kind.Id == 5)
          ionActivation.Kind.Id = 0;
        // The kind Id is cast straight to IonActivation. Each item keeps both the normalized and
        // the absolute amount, in stored order.
        ia.Add(new IonActivationItem((IonActivation)ionActivation.Kind.Id, ionActivation.NormalizedAmount ,ionActivation.AbsoluteAmount));
      }
      // Without a stored analyzer the out value is Analyzer.Unknown; otherwise the Id is cast
      // directly to the enum.
      if (metaData.MsMsInfo.MassAnalyzerSpecified)
        analyzer = (Analyzer)metaData.MsMsInfo.MassAnalyzer.Id;
      else
        analyzer = Analyzer.Unknown;
      //ScanNumber and ParentScanNumber
      if (metaData.ScanInfo.ScanNumberSpecified)
        scanNumber = metaData.ScanInfo.ScanNumber;
      else
        scanNumber = null;
      // Scan numbers are null when not specified, so callers can tell a missing number from zero.
      if (metaData.ScanInfo.ParentScanNumberSpecified)
        parentScanNumber = metaData.ScanInfo.ParentScanNumber;
      else
        parentScanNumber = null;
      //AdditionalInfoGroup
      MapAdditionaInfo(result.AdditionalInfo, metaData.AdditionalInfos);
    }


    /// <summary>
    /// Overwrites the caption and URL of the existing target and appends one UrlReference per
    /// stored id URI, mapping the descriptor's Caption to Key and Url to KeyUrl. References already
    /// on the target are kept.
    /// </summary>
    private static void FillUrlReference(HomePageUrlReference newMetadata, XmlIdentifierMetaData oldMetadata)
    {
      newMetadata.Caption = oldMetadata.HomeUri.Caption;
      newMetadata.Url = oldMetadata.HomeUri.Url;
      foreach (var uriDescriptor in oldMetadata.IdUriList)
      {
        newMetadata.References.Add(new UrlReference() { KeyUrl = uriDescriptor.Url, Key = uriDescriptor.Caption });
      }
    }
    /// <summary>
    /// Appends one CuratorInfoItem per stored URI descriptor, copying Caption to Caption and Url to
    /// Link.
    /// </summary>
    private static void MapCurators(CuratorGroup @new, List<XmlUriDescriptor> oldInfos)
    {
      foreach (var uriDescriptor in oldInfos)
      {
        @new.Values.Add(new CuratorInfoItem() {Caption = uriDescriptor.Caption, Link = uriDescriptor.Url});
      }
    }
    /// <summary>
    /// Appends the key/value pairs as stored, in order; duplicate keys are not merged.
    /// </summary>
    private static void MapAdditionaInfo(AdditionalInfoGroup newInfos,List<XmlKeyValuePairMetaData> oldInfos)
    {
      foreach (var infos in oldInfos)
      {
        newInfos.Values.Add(new AdditionalInfoGroupItem() { Key = infos.Key, Value = infos.Value });
      }
    }

    /// <summary>
    ///   From XML infos could be: new(2.2.0),old(2.1.0) and older - before parsed in delphi(2.0.0, only UTF8 format)
    /// </summary>
    private static string LoadXmlString(BinaryReader reader, bool throwException = true)
    {
      // The expected header is 2.2.0, and CheckStreamVersion reports the version actually found in
      // binversion. Each supported version is followed by an Int32 that is read and discarded,
      // then the text. For 2.2.0 the text is read with StringFromStream16, for 2.1.0 with
      // StringFromStream8, and for 2.0.0 with BinaryReader.ReadString as a length-prefixed string.
      var version = new CaptionedStreamableVersion(2, 2, 0, "RenriNor Info Parameters");
      CaptionedStreamableVersion binversion;
      version.CheckStreamVersion(reader, out binversion);
      if (binversion.MainVer == 2 && binversion.SecVer == 2 && binversion.Patch == 0)
      {
        reader.ReadInt32(); // char length
        return Helper.Helpers.StringFromStream16(reader, 0);
      }
      if (binversion.MainVer == 2 && binversion.SecVer == 1 && binversion.Patch == 0)
      {
        reader.ReadInt32(); // char length
        return Helper.Helpers.StringFromStream8(reader, 0);
      }
      if (binversion.MainVer == 2 && binversion.SecVer == 0 && binversion.Patch == 0)
      {
        reader.ReadInt32(); // char length
        return reader.ReadString();
      }
      // Any other version either throws, which is the default used by the tree and spectrum
      // loaders, or returns an empty string. The compound loader treats that empty string as the
      // cue to fall back to the Delphi reader.
      if (throwException)
        throw new InvalidProgramException(string.Format("Not XML CommonInfo. Version: {0}", binversion.ToString()));
      return string.Empty;
    }
  }
}
