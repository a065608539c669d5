using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace RenriNor.MassFrontier.XmlMetaData
{
    /// <summary>
    /// Marks a property as a value of the old XML info format, under the given element name or
    /// the property's own name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class XmlValueAttribute : Attribute
    {
        public XmlValueAttribute(string name = null)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Caption of a property in the old XML info format.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class XmlMetaAttribute : Attribute
    {
        public XmlMetaAttribute(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; private set; }
    }

    /// <summary>
    /// Root of an old XML info document. Each scalar value has a "Specified" flag that the
    /// serializer sets when the element is present.
    /// </summary>
    public abstract class XmlMetaDataRoot<T> where T : XmlMetaDataRoot<T>
    {
        public static T Deserialize(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }

    public class XmlCompoundMetaData : XmlMetaDataRoot<XmlCompoundMetaData>
    {
        public XmlCompoundNamesMetaData Names = new XmlCompoundNamesMetaData();
        public XmlIdNumbersMetaData IdNumbers = new XmlIdNumbersMetaData();
    }

    public class XmlNameMetaData
    {
        public string Name;
    }

    public class XmlCompoundNamesMetaData
    {
        public XmlNameMetaData CompoundName = new XmlNameMetaData();
        public XmlNameMetaData SystematicName = new XmlNameMetaData();
        public List<XmlNameMetaData> SynonymList = new List<XmlNameMetaData>();
    }

    public class XmlIdNumbersMetaData
    {
        public long CAS;
        [XmlIgnore] public bool CASSpecified;
        public string InChI;
        [XmlIgnore] public bool InChISpecified;
        public string InChIKey;
        [XmlIgnore] public bool InChIKeySpecified;
        public string SMILES;
        [XmlIgnore] public bool SMILESSpecified;
        public XmlFixedIdNumbersMetaData FixedIdNumbers = new XmlFixedIdNumbersMetaData();
        public List<XmlIdentifierMetaData> OptionalIdNumbers = new List<XmlIdentifierMetaData>();
    }

    public class XmlFixedIdNumbersMetaData
    {
        public XmlIdentifierMetaData ChEBI = new XmlIdentifierMetaData();
        public XmlIdentifierMetaData ChEMBL = new XmlIdentifierMetaData();
        public XmlIdentifierMetaData ChemIdPlus = new XmlIdentifierMetaData();
        public XmlIdentifierMetaData ChemSpider = new XmlIdentifierMetaData();
        public XmlIdentifierMetaData DrugBank = new XmlIdentifierMetaData();
        public XmlIdentifierMetaData ValvoviaScientific = new XmlIdentifierMetaData();
        public XmlIdentifierMetaData HMDb = new XmlIdentifierMetaData();
        public XmlIdentifierMetaData KEGG = new XmlIdentifierMetaData();
        public XmlIdentifierMetaData LipidMAPS = new XmlIdentifierMetaData();
        public XmlIdentifierMetaData MMCD = new XmlIdentifierMetaData();
        public XmlIdentifierMetaData MetaboLights = new XmlIdentifierMetaData();
        public XmlIdentifierMetaData PubChem = new XmlIdentifierMetaData();
        public XmlIdentifierMetaData WebBook = new XmlIdentifierMetaData();
        public XmlIdentifierMetaData Wikipedia = new XmlIdentifierMetaData();
    }

    public class XmlIdentifierMetaData
    {
        public XmlUriDescriptor HomeUri = new XmlUriDescriptor();
        public List<XmlUriDescriptor> IdUriList = new List<XmlUriDescriptor>();
    }

    public class XmlUriDescriptor
    {
        public string Caption;
        public string Url;
    }

    public class XmlKeyValuePairMetaData
    {
        public string Key;
        public string Value;
    }

    public class XmlAmountMetaData
    {
        public double Amount;
        public string Units;
    }

    public class XmlIdMetaData
    {
        public int Id;
    }

    public class XmlTreeMetaData : XmlMetaDataRoot<XmlTreeMetaData>
    {
        public XmlChromatographicMetaData ChromatographicData = new XmlChromatographicMetaData();
        public XmlContributorsMetaData Contributors = new XmlContributorsMetaData();
        public XmlInstrumentMetaData Instrument = new XmlInstrumentMetaData();
        public XmlSampleMetaData Sample = new XmlSampleMetaData();
        public XmlSoftwareMetaData Software = new XmlSoftwareMetaData();
        public List<XmlKeyValuePairMetaData> AdditionalInfos = new List<XmlKeyValuePairMetaData>();
    }

    public class XmlChromatographicMetaData
    {
        public string ColumnParameters;
        [XmlIgnore] public bool ColumnParametersSpecified;
        public string FileName;
        [XmlIgnore] public bool FileNameSpecified;
        public XmlAmountMetaData FlowRate;
        [XmlIgnore] public bool FlowRateSpecified;
        public string FlowGradient;
        [XmlIgnore] public bool FlowGradientSpecified;
        public long MaxIntegratedIntensity;
        [XmlIgnore] public bool MaxIntegratedIntensitySpecified;
        public string MobilePhase;
        [XmlIgnore] public bool MobilePhaseSpecified;
        public double RI;
        [XmlIgnore] public bool RISpecified;
        public string RIDescription;
        [XmlIgnore] public bool RIDescriptionSpecified;
        public double RT;
        [XmlIgnore] public bool RTSpecified;
        public string SolventA;
        [XmlIgnore] public bool SolventASpecified;
        public string SolventB;
        [XmlIgnore] public bool SolventBSpecified;
        public XmlAmountMetaData Temperature;
        [XmlIgnore] public bool TemperatureSpecified;
    }

    public class XmlContributorsMetaData
    {
        public XmlContributorMetaData Contributor = new XmlContributorMetaData();
        public List<XmlUriDescriptor> Curators = new List<XmlUriDescriptor>();
    }

    public class XmlContributorMetaData
    {
        private DateTime acquisitionDate;

        [XmlElement("AcquisitionDate")]
        public DateTime AcquisitionDateValue
        {
            get { return acquisitionDate; }
            set { acquisitionDate = value; AcquisitionDateSpecified = true; }
        }
        [XmlIgnore] public bool AcquisitionDateSpecified;
        public string Address;
        [XmlIgnore] public bool AddressSpecified;
        public string EMail;
        [XmlIgnore] public bool EMailSpecified;
        public string Institute;
        [XmlIgnore] public bool InstituteSpecified;
        public string Operator;
        [XmlIgnore] public bool OperatorSpecified;
        public string ShortCut;
        [XmlIgnore] public bool ShortCutSpecified;
        public string Hyperlink;
        [XmlIgnore] public bool HyperlinkSpecified;
    }

    public class XmlInstrumentMetaData
    {
        public XmlIdMetaData Inlet;
        [XmlIgnore] public bool InletSpecified;
        public string InstrumentName;
        [XmlIgnore] public bool InstrumentNameSpecified;
        public XmlIdMetaData IonizationMethod;
        [XmlIgnore] public bool IonizationMethodSpecified;
    }

    public class XmlSampleMetaData
    {
        public string Buffer;
        [XmlIgnore] public bool BufferSpecified;
        public string CompoundSource;
        [XmlIgnore] public bool CompoundSourceSpecified;
        public XmlAmountMetaData Concentration;
        [XmlIgnore] public bool ConcentrationSpecified;
        public double pH;
        [XmlIgnore] public bool pHSpecified;
        public string Solvent;
        [XmlIgnore] public bool SolventSpecified;
    }

    public class XmlSoftwareMetaData
    {
        public string Acquisition;
        [XmlIgnore] public bool AcquisitionSpecified;
        public string Processing;
        [XmlIgnore] public bool ProcessingSpecified;
    }

    public class XmlSpectrumMetaData : XmlMetaDataRoot<XmlSpectrumMetaData>
    {
        public XmlFileInfoMetaData FileInfo = new XmlFileInfoMetaData();
        public XmlScanInfoMetaData ScanInfo = new XmlScanInfoMetaData();
        public XmlMsMsInfoMetaData MsMsInfo = new XmlMsMsInfoMetaData();
        public List<XmlKeyValuePairMetaData> AdditionalInfos = new List<XmlKeyValuePairMetaData>();
    }

    public class XmlFileInfoMetaData
    {
        private DateTime acquisitionDate;
        private DateTime creationDate;

        [XmlElement("AcquisitionDate")]
        public DateTime AcquisitionDateValue
        {
            get { return acquisitionDate; }
            set { acquisitionDate = value; AcquisitionDateSpecified = true; }
        }
        [XmlIgnore] public bool AcquisitionDateSpecified;
        [XmlElement("CreationDate")]
        public DateTime CreationDateValue
        {
            get { return creationDate; }
            set { creationDate = value; CreationDateSpecified = true; }
        }
        [XmlIgnore] public bool CreationDateSpecified;
        public string CreatorId;
        [XmlIgnore] public bool CreatorIdSpecified;
        public string InstrumentMethodFileName;
        [XmlIgnore] public bool InstrumentMethodFileNameSpecified;
        public string RawFileName;
        [XmlIgnore] public bool RawFileNameSpecified;
        public int VersionNumber;
        [XmlIgnore] public bool VersionNumberSpecified;
    }

    public class XmlScanInfoMetaData
    {
        private bool backGdSubtracted;

        public string Filter;
        [XmlIgnore] public bool FilterSpecified;
        [XmlElement("BackGdSubtracted")]
        public bool BackGdSubtractedValue
        {
            get { return backGdSubtracted; }
            set { backGdSubtracted = value; BackGdSubtractedSpecified = true; }
        }
        [XmlIgnore] public bool BackGdSubtractedSpecified;
        public double RT;
        [XmlIgnore] public bool RTSpecified;
        public double TIC;
        [XmlIgnore] public bool TICSpecified;
        public int ScanNumber;
        [XmlIgnore] public bool ScanNumberSpecified;
        public int ParentScanNumber;
        [XmlIgnore] public bool ParentScanNumberSpecified;
    }

    public class XmlMsMsInfoMetaData
    {
        private bool widebandActivation;

        public string CollisionGas;
        [XmlIgnore] public bool CollisionGasSpecified;
        public XmlAmountMetaData CollisionGasPressure;
        [XmlIgnore] public bool CollisionGasPressureSpecified;
        [XmlElement("WidebandActivation")]
        public bool WidebandActivationValue
        {
            get { return widebandActivation; }
            set { widebandActivation = value; WidebandActivationSpecified = true; }
        }
        [XmlIgnore] public bool WidebandActivationSpecified;
        public List<XmlIonActivationMetaData> IonActivations = new List<XmlIonActivationMetaData>();
        public XmlIdMetaData MassAnalyzer;
        [XmlIgnore] public bool MassAnalyzerSpecified;
    }

    public class XmlIonActivationMetaData
    {
        public XmlIdMetaData Kind = new XmlIdMetaData();
        public double NormalizedAmount;
        public double AbsoluteAmount;
    }
}
