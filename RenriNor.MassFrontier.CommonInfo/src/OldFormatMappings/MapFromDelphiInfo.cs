/*
 * Converts info blocks saved in an older grouped name/value binary format into the current
 * compound, spectral-tree and spectrum info objects. Each Load method reads the stream into a
 * fresh DelphiInfos instance and passes it to the matching ReMap method. Each ReMap method walks
 * every group and value, skips null values and dispatches on the group and value name pair to set
 * properties or add references. A failure while mapping any single value stops the whole mapping
 * with an ArgumentOutOfRangeException naming that group and value, and whatever was already
 * written stays in the result. Spectral-tree mapping first derives software info from free-text
 * comments, and spectrum mapping ends by re-deriving activation type and collision energy from the
 * scan filter string, overriding what the loop set.
 */
using System;
using System.IO;
using RenriNor.Helper;
using RenriNor.MassFrontier.CommonInfo.Compound;

namespace RenriNor.MassFrontier.CommonInfo.OldFormatMappings
{
    public static class MapFromDelphiInfo
    {
        /// <summary>
        /// Deserialize compoundInfo from Byte array buffer saved from Delphi implementation
        /// This format is ancestor to CompoundCommonInfo xml
        /// </summary>
        /// <param name="reader">reader over the bytes saved in Delphi's saving format</param>
        /// <param name="result">compound info which receives the mapped values</param>
        public static void LoadDelphiCompoundInfo(this CompoundCommonInfo result, BinaryReader reader)
        {
            // The whole stream is loaded before any mapping starts, and result is not passed to
            // LoadFromStream, so a read failure leaves result unchanged.
            var oldInfos = new DelphiInfos();
            oldInfos.LoadFromStream(reader);

            ReMapCompoundInfo(result, oldInfos);
        }

        /// <summary>
        /// Deserialize spectralTreeInfo from Byte array buffer saved from Delphi implementation
        /// This format is ancestor to SpectralTreeCommonInfo xml
        /// </summary>
        public static void LoadDelphiSpectralTreeInfo(this MSSpectralTreeCommonInfo result, BinaryReader reader)
        {
            // Same two-step path as the compound loader: load everything first, then map onto
            // result.
            var oldInfos = new DelphiInfos();
            oldInfos.LoadFromStream(reader);

            ReMapSpectralTreeInfo(result, oldInfos);
        }

        /// <summary>
        /// Deserialize MSSpectrumCommonInfo from Byte array buffer saved from Delphi implementation
        /// </summary>
        public static void LoadDelphiSpectrumInfo(MSSpectrumCommonInfo result, BinaryReader reader,
            out int? scanNo, out double? halfIsoWidth, out IonActivation ia, out double? nceEnergy)
        {
            // Unlike the two loaders above, this is not an extension method; the four out values
            // come straight from ReMapSpectrumInfo.
            var oldInfos = new DelphiInfos();
            oldInfos.LoadFromStream(reader);

            ReMapSpectrumInfo(result, oldInfos, out scanNo, out halfIsoWidth, out ia, out nceEnergy);
        }

        /// <summary>
        /// map Delphi specific format to mf express xml
        /// </summary>
        public static void ReMapCompoundInfo(this CompoundCommonInfo result, DelphiInfos oldInfos)
        {
            // The flag is set before any value is written and this method never clears it, so it
            // stays set whether mapping returns or throws.
            result.IsWasModifiedLocked = true;

            // remap all values
            foreach (DelphiInfoGroup group in oldInfos.Groups)
            {
                string groupName = group.Name;
                foreach (DelphiInfoValue oldInfoValue in group.Values)
                {
                    string k = oldInfoValue.Name;
                    // Null values are skipped before the try block, so they never reach a branch
                    // and never raise the wrapped exception.
                    if (oldInfoValue.Value == null) continue;
                    try
                    {
                        // The branches form one chain tested in order, and the first matching
                        // group/name pair wins. Most identifier-style values become a
                        // HomePageUrlReference with the stored caption and a single UrlReference
                        // keyed by the value's text, added to OptionalReferences once per value.
                        // Names that match no branch are ignored.
                        if (groupName == "Compound" && k == "RS")
                        {
                            var rr = new HomePageUrlReference { Caption = oldInfoValue.Caption };
                            rr.References.Add(new UrlReference { Key = oldInfoValue.Value.ToString() });
                            result.References.OptionalReferences.Add(rr);
                        }
                        else if (groupName == "Compound" && k == "OtherID")
                        {
                            var rr = new HomePageUrlReference { Caption = oldInfoValue.Caption };
                            rr.References.Add(new UrlReference { Key = oldInfoValue.Value.ToString() });
                            result.References.OptionalReferences.Add(rr);
                        }
                        else if (groupName == "Synonyms" && k == "Synonym")
                        {
                            // Splitting uses StringSplitOptions.None, so empty pieces are kept.
                            // For example, "<P>a</P><BR><BR>b" yields the synonyms "a", "" and
                            // "b", each added as its own SynonymInfoItem.
                            foreach (string synonymItem in oldInfoValue.Value.ToString().Split(new[] { "<BR>" }, StringSplitOptions.None))
                            {
                                result.Synonyms.Values.Add(new SynonymInfoItem { Synonym = synonymItem.Replace("<P>", "").Replace("</P>", "") });
                            }
                        }
                        else if (groupName == "Compound" && k == "MerckIndex")
                        {
                            var rr = new HomePageUrlReference { Caption = oldInfoValue.Caption };
                            rr.References.Add(new UrlReference { Key = oldInfoValue.Value.ToString() });
                            result.References.OptionalReferences.Add(rr);
                        }
                        else if (groupName == "Compound" && k == "BRN")
                        {
                            var rr = new HomePageUrlReference { Caption = oldInfoValue.Caption };
                            rr.References.Add(new UrlReference { Key = oldInfoValue.Value.ToString() });
                            result.References.OptionalReferences.Add(rr);
                        }
                        else if (groupName == "Synonyms" && k == "ECNr")
                        {
                        }
                        else if (groupName == "Compound" && k == "MDLNr")
                        {
                            var rr = new HomePageUrlReference { Caption = oldInfoValue.Caption };
                            rr.References.Add(new UrlReference { Key = oldInfoValue.Value.ToString() });
                            result.References.OptionalReferences.Add(rr);
                        }
                        else if (groupName == "Compound" && k == "IChI")
                        {
                            // A direct cast, so a value whose boxed type is not string throws
                            // InvalidCastException, which the catch below rethrows with the group
                            // and name.
                            result.Identifiers.InChI = (string)oldInfoValue.Value;
                        }
                        else if (groupName == "Compound" && k == "ECNr")
                        {
                            var rr = new HomePageUrlReference { Caption = oldInfoValue.Caption };
                            rr.References.Add(new UrlReference { Key = oldInfoValue.Value.ToString() });
                            result.References.OptionalReferences.Add(rr);
                        }
                        else if (groupName == "Compound" && k == "CAS")
                        {
                            // long.Parse accepts only an optional sign and digits here, so a value
                            // containing separators such as hyphens throws FormatException and
                            // aborts the mapping.
                            result.Identifiers.CAS = long.Parse(oldInfoValue.Value.ToString());
                        }
                        else if (groupName == "Compound" && k == "CommProductName")
                        {
                            // CommProductName and IUPACName map to the two name fields by direct
                            // string cast, with the same cast rule as the InChI value.
                            result.Names.CompoundName = (string)oldInfoValue.Value;
                        }
                        else if (groupName == "Compound" && k == "IUPACName")
                        {
                            result.Names.SystematicName = (string)oldInfoValue.Value;
                        }
                        else if (groupName == "Compound" && k == "BeilsteinIndex")
                        {
                            var rr = new HomePageUrlReference { Caption = oldInfoValue.Caption };
                            rr.References.Add(new UrlReference { Key = oldInfoValue.Value.ToString() });
                            result.References.OptionalReferences.Add(rr);
                        }
                        else if (groupName == "Synonyms" && k == "LiteratureReference")
                        {
                            var rr = new HomePageUrlReference { Caption = oldInfoValue.Caption };
                            rr.References.Add(new UrlReference { Key = oldInfoValue.Value.ToString() });
                            result.References.OptionalReferences.Add(rr);
                        }
                        else if (groupName == "BiologicalActivity" && k == "MetabolicPathwayOtherDB")
                        {
                            var rr = new HomePageUrlReference { Caption = oldInfoValue.Caption };
                            rr.References.Add(new UrlReference { Key = oldInfoValue.Value.ToString() });
                            result.References.OptionalReferences.Add(rr);
                        }
                        else if (groupName == "BiologicalActivity" && k == "MetabolicPathwayPROOT")
                        {
                            var rr = new HomePageUrlReference { Caption = oldInfoValue.Caption };
                            rr.References.Add(new UrlReference { Key = oldInfoValue.Value.ToString() });
                            result.References.OptionalReferences.Add(rr);
                        }
                        else if (groupName == "BiologicalActivity" && k == "MetabolicPathwayKEGG")
                        {
                            // These three BiologicalActivity values are appended to the KEGG
                            // reference list as bare keys, with no caption wrapper, unlike the
                            // OptionalReferences branches.
                            result.References.KEGG.References.Add(new UrlReference { Key = oldInfoValue.Value.ToString() });
                        }
                        else if (groupName == "BiologicalActivity" && k == "MetabolicPathway")
                        {
                            result.References.KEGG.References.Add(new UrlReference { Key = oldInfoValue.Value.ToString() });
                        }
                        else if (groupName == "BiologicalActivity" && k == "TherapeuticCategory")
                        {
                            result.References.KEGG.References.Add(new UrlReference { Key = oldInfoValue.Value.ToString() });
                        }
                    }
                    catch (Exception valueEx)
                    {
                        // The original exception is kept as the inner exception. Throwing here
                        // also ends the outer loops, so later groups and values are not mapped.
                        throw new ArgumentOutOfRangeException(string.Format("Exception occurred while mapping old InfoValues to InfoValueXml GroupName {0} , ValueName {1}", groupName, k), valueEx);
                    }
                }
            }
        }

        /// <summary>
        /// map Delphi specific format to mf express xml
        /// </summary>
        public static void ReMapSpectralTreeInfo(this MSSpectralTreeCommonInfo result, DelphiInfos oldInfos)
        {
            // Software info is filled before the value loop. CreateSoftwareGroup swallows its own
            // exceptions, so a failure there never stops the value mapping.
            CreateSoftwareGroup(result, oldInfos);
            foreach (DelphiInfoGroup group in oldInfos.Groups)
            {
                string groupName = group.Name;
                foreach (DelphiInfoValue oldInfoValue in group.Values)
                {
                    string k = oldInfoValue.Name;
                    if (oldInfoValue.Value == null) continue;

                    try
                    {
                        if (groupName == "InstrumentInfo" && k == "IonizationMethod")
                        {
                            // The old ionization codes are remapped in one switch pass before the
                            // enum cast. For example, 18 becomes 0, 21 becomes 20 and 22 becomes
                            // 21. Because only one case runs, 22 ends at 21 and is not carried on
                            // to 20. Other codes pass through unchanged.
                            int ionTypeToCast = oldInfoValue.Value == null ? -1 : Convert.ToInt32(oldInfoValue.Value);
                            // old Delphi codes which differ from the current ionization method values
                            switch (ionTypeToCast)
                            {
                                case 18:
                                    ionTypeToCast = 0;
                                    break;
                                case 21:
                                    ionTypeToCast = 20;
                                    break;
                                case 22:
                                    ionTypeToCast = 21;
                                    break;
                            }

                            // The cast does not check the number against the enum, so an unlisted
                            // code is stored as that raw enum value.
                            result.InstrumentInfo.IonizationMethod = (IonizationMethod)ionTypeToCast;
                        }
                        else if (groupName == "InstrumentInfo" && k == "IonisationMode")
                        {
                        }
                        else if (groupName == "InstrumentInfo" && k == "Inlet")
                        {
                            int inlet = oldInfoValue.Value == null ? -1 : Convert.ToInt32(oldInfoValue.Value);
                            // Inlet is stored as a plain integer with no remapping.
                            result.InstrumentInfo.Inlet = inlet;
                        }
                        else if (groupName == "InstrumentInfo" && (k == "MassAnalyzer1" || k == "MassAnalyzer2"))
                        {

                            int maTypeToCast = oldInfoValue.Value == null ? -1 : Convert.ToInt32(oldInfoValue.Value);
                        }
                        else if (groupName == "InstrumentInfo" && k == "InstName")
                        {
                            // From here on, the branches that have a body copy each value's text
                            // straight into InstrumentInfo or ChromatographicData. Recognized
                            // names with empty bodies consume the value without storing it.
                            result.InstrumentInfo.InstrumentName = oldInfoValue.Value.ToString();
                        }
                        else if (groupName == "InstrumentInfo" && k == "InstModel")
                        {
                        }
                        else if (groupName == "InstrumentInfo" && k == "InstSerialNumber")
                        {
                        }
                        else if (groupName == "InstrumentInfo" && k == "InstSoftwareVersion")
                        {
                        }
                        else if (groupName == "ChromatogramInfo" && k == "FileName")
                        {
                            result.ChromatographicData.FileName = oldInfoValue.Value.ToString();
                        }
                        else if (groupName == "ChromatogramInfo" && k == "MaxIntegIntensity")
                        {
                            // int.Parse rejects decimal or out-of-range text, for example "12.5",
                            // and the resulting exception aborts the whole mapping through the
                            // catch below.
                            result.ChromatographicData.MaxIntegratedIntensity = int.Parse(oldInfoValue.Value.ToString());
                        }
                        else if (groupName == "ChromatogramInfo" && k == "ColumnParameters")
                        {
                            result.ChromatographicData.ColumnParameters = oldInfoValue.Value.ToString();
                        }
                        else if (groupName == "ChromatogramInfo" && k == "MobilePhase")
                        {
                            result.ChromatographicData.MobilePhase = oldInfoValue.Value.ToString();
                        }
                        else if (groupName == "ChromatogramInfo" && k == "Temperature")
                        {
                        }
                        else if (groupName == "ChromatogramInfo" && k == "FlowRate")
                        {
                        }
                        else if (groupName == "SampleInfo" && k == "SampleType")
                        {
                        }
                        else if (groupName == "Operator")
                        {
                        }
                    }
                    catch (Exception tsvalueEx)
                    {
                        // Same wrapping as the compound mapping: the group and value name are
                        // reported, and values already mapped remain in result.
                        throw new ArgumentOutOfRangeException(string.Format("Exception occurred while mapping old InfoValues to InfoValueXml GroupName {0} , ValueName {1}", groupName, k), tsvalueEx);
                    }
                }
            }
        }

        /// <summary>
        /// map Delphi specific format to mf express xml
        /// </summary>
        public static void ReMapSpectrumInfo(MSSpectrumCommonInfo result, DelphiInfos oldInfos,
            out int? scanNo, out double? halfIsoWidth, out IonActivation ia, out double? nceEnergy)
        {
            // The outs get defaults first, so a caller gets null or Unknown for any value the data
            // does not contain or that the filter step below does not derive.
            halfIsoWidth = null;
            scanNo = null;
            ia = IonActivation.Unknown;
            nceEnergy = null;
            foreach (DelphiInfoGroup group in oldInfos.Groups)
            {
                string groupName = group.Name;
                foreach (DelphiInfoValue oldInfoValue in group.Values)
                {
                    string k = oldInfoValue.Name;
                    if (oldInfoValue.Value == null) continue;

                    try
                    {
                        // Caption, CollisionEnergyType and SourceCID are recognized but left
                        // unmapped. ScanNumber, CollisionEnergy, IsolationWidth and IonActivation
                        // go to the out parameters rather than to result.
                        if (groupName == "ScanInfo" && k == "Caption")
                        {
                        }
                        else if (groupName == "ScanInfo" && k == "Filter")
                        {
                            result.ScanInfo.Filter = (string)oldInfoValue.Value;
                        }
                        else if (groupName == "ScanInfo" && k == "TIC")
                        {
                            result.ScanInfo.Tic = Convert.ToDouble(oldInfoValue.Value);
                        }
                        else if (groupName == "ScanInfo" && k == "BackGdSubtracted")
                        {
                            result.ScanInfo.BackgroundSubtracted = Convert.ToBoolean(oldInfoValue.Value);
                        }
                        else if (groupName == "ScanInfo" && k == "ScanNumber")
                        {
                            scanNo = Convert.ToInt32(oldInfoValue.Value);
                        }
                        else if (groupName == "ScanInfo" && k == "RT")
                        {
                            result.ScanInfo.Rt = Convert.ToDouble(oldInfoValue.Value);
                        }
                        else if (groupName == "MSMSInfo" && k == "IonActivation")
                        {
                            // Code 5 is remapped to 0 before the cast. Any number not defined in
                            // IonActivation then falls back to Unknown. The value set here can
                            // still be replaced by the filter step after the loop.
                            int intToCast = oldInfoValue.Value == null ? -1 : Convert.ToInt32(oldInfoValue.Value);
                            switch (intToCast)
                            {
                                case 5:
                                    intToCast = 0;
                                    break;
                            }

                            ia = (IonActivation)(intToCast);
                            if (!Enum.IsDefined(typeof(IonActivation), ia))
                            {
                                ia = IonActivation.Unknown;
                            }
                        }
                        else if (groupName == "MSMSInfo" && k == "CollisionEnergyType")
                        {
                        }
                        else if (groupName == "MSMSInfo" && k == "CollisionEnergy")
                        {
                            // The filter step after the loop overwrites this value when the filter
                            // carries a parsable SID energy.
                            nceEnergy = Convert.ToDouble(oldInfoValue.Value);
                        }
                        else if (groupName == "MSMSInfo" && k == "CollisionGas")
                        {
                            result.MsMsInfo.ColisionGas = oldInfoValue.Value.ToString();
                        }
                        else if (groupName == "MSMSInfo" && k == "CollisionGasPreassure")
                        {
                            result.MsMsInfo.ColisionGasPressureAmout = Convert.ToDouble(oldInfoValue.Value);
                        }
                        else if (groupName == "MSMSInfo" && k == "SourceCID")
                        {
                        }
                        else if (groupName == "MSMSInfo" && k == "IsolationWidth")
                        {
                            // This is an unboxing cast, so it only succeeds when the stored value
                            // is a boxed double. A boxed int or float throws InvalidCastException,
                            // which is wrapped below.
                            halfIsoWidth = (double) oldInfoValue.Value;
                        }
                        else if (groupName == "MSMSInfo" && k == "WidebandActivation")
                        {
                            result.MsMsInfo.WidebandActivation = Convert.ToBoolean(oldInfoValue.Value);
                        }
                        else if (groupName == "FileInfo" && k == "RawFileName")
                        {
                            result.FileInfo.RawFileName = oldInfoValue.Value.ToString();
                        }
                        else if (groupName == "FileInfo" && k == "CreationDate")
                        {
                            // The value is converted to text first and then parsed with the
                            // current culture's date rules, so the result depends on the machine's
                            // culture settings.
                            result.FileInfo.CreationDate = Convert.ToDateTime(oldInfoValue.Value.ToString());
                        }
                        else if (groupName == "FileInfo" && k == "CreatorID")
                        {
                            result.FileInfo.CreatorId = oldInfoValue.Value.ToString();
                        }
                        else if (groupName == "FileInfo" && k == "VersionNumber")
                        {
                            result.FileInfo.VersionNumber = Convert.ToInt32(oldInfoValue.Value);
                        }
                        else if (groupName == "FileInfo" && k == "InstrumentMethodFileName")
                        {
                            result.FileInfo.InstrumentMethodFileName = oldInfoValue.Value.ToString();
                        }
                        else if (groupName == "FileInfo" && k == "AcquisitionDate")
                        {
                            result.FileInfo.AcquisitionDate = Convert.ToDateTime(oldInfoValue.Value.ToString());
                        }
                    }
                    catch (Exception tsvalueEx)
                    {
                        // As in the other mappers, any single bad value aborts the rest of the
                        // loop.
                        throw new ArgumentOutOfRangeException(string.Format("Exception occurred while mapping old InfoValues to InfoValueXml GroupName {0} , ValueName {1}", groupName, k), tsvalueEx);
                    }
                }
            }

            // fix some issues
            // use CIDMethod from Filter
            // It is not optimal solution, but we need to create something, because
            // Delphi implementation do not identified such values at all. But the original db must contain this value here and there somehow.
            // Anyway we try to earn as much information as possible, because as much as we are not able to capture some original property null value
            // is the worst case, which we want to avoid
            string filter = result.ScanInfo.Filter;
            // This step runs after the loop on purpose, so that values derived from the filter
            // take precedence over IonActivation and CollisionEnergy values read from the groups.
            // An empty or null filter leaves the loop's results unchanged.
            if (!string.IsNullOrEmpty(filter))
            {
                // LastIndexOf returns -1 when there is no '@', and the suffix check below then
                // reads from the start of the filter.
                int idxSuffix = filter.LastIndexOf("@");
                // "ms " is matched case-sensitively, while "SID=" is matched ignoring case. Both
                // must be present before an energy is parsed.
                bool parsed = filter.IndexOf("ms ", StringComparison.InvariantCulture) >= 0 && filter.IndexOf("SID=", StringComparison.InvariantCultureIgnoreCase) >= 0;
                if (parsed)
                {
                    int idxSid = filter.IndexOf("SID=", StringComparison.InvariantCultureIgnoreCase);
                    while (idxSid < filter.Length && !char.IsDigit(filter[idxSid])) idxSid++;
                    if (idxSid < filter.Length)
                    {
                        // Only consecutive digits are taken, so "SID=25" gives "25", which parses
                        // to 25.0, while "SID=25.5" also gives "25" because the '.' ends the run.
                        // The check above ensures at least one digit, so vlen is at least 1.
                        int vlen = 0;
                        while (idxSid + vlen < filter.Length && char.IsDigit(filter[idxSid + vlen])) vlen++;
                        double energy;
                        if (double.TryParse(filter.Substring(idxSid, vlen), out energy))
                        {
                            nceEnergy = energy;
                        }
                    }
                }

                try
                {
                    // The three characters after the last '@' are compared with "hcd", ignoring
                    // case. With "@hcd35.00" the activation is HCD. If fewer than three characters
                    // follow, Substring throws and the catch sets Unknown.
                    if (string.Compare(filter.Substring(idxSuffix + 1, 3), "hcd", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        ia = IonActivation.HCD;
                    }
                    else
                    {
                        ia = parsed ? IonActivation.CID : IonActivation.CID;
                    }
                }
                catch (Exception)
                {
                    // Both the out-of-range Substring case and any other failure here end with
                    // Unknown, replacing whatever the loop had set.
                    ia = IonActivation.Unknown;
                }
            }
        }

        /// <summary>
        /// Any exception from the lookups or the fill methods is swallowed, so software info may be
        /// left partly or wholly unset without the caller knowing.
        /// </summary>
        private static void CreateSoftwareGroup(MSSpectralTreeCommonInfo newInfo, DelphiInfos oldValues)
        {
            try
            {
                DelphiInfoValue oldComments = oldValues.FindValue("Comments", "Comments", true);
                DelphiInfoValue oldInstSoftwareVersion = oldValues.FindValue("InstrumentInfo", "InstSoftwareVersion", true);
                // Acquisition is filled before processing, and both read the same comment value.
                // The bool returned by FillAquisition is not used here.
                FillAquisition(newInfo, oldComments, oldInstSoftwareVersion);
                FillProcessing(newInfo, oldComments);
            }
            catch (Exception)
            {
            }
        }

        private static void FillProcessing(MSSpectralTreeCommonInfo newInfo, DelphiInfoValue comment)
        {
            // The 'as string' test treats a comment whose value is not a string the same as a
            // missing or empty one, and nothing is written.
            if (comment != null && !string.IsNullOrEmpty(comment.Value as string))
            {
                var strComments = (string)comment.Value;
                // The marker is matched ignoring case. The stored text starts at the marker, not
                // at the start of its line.
                int mfOffset = strComments.IndexOf("RenriNor Mass Frontier", StringComparison.OrdinalIgnoreCase);
                if (mfOffset >= 0)
                {
                    // shrinks to the end of the line or the end of the string
                    int idxEol = strComments.IndexOf('\r', mfOffset);
                    // A carriage return anywhere after the marker is used before any line feed.
                    // The line feed is searched only when no carriage return follows.
                    if (idxEol < 0)
                    {
                        idxEol = strComments.IndexOf('\n', mfOffset);
                    }

                    // When a line end is found it lies after the marker, so idxEol > 0 holds and
                    // the text is cut just before it. Otherwise everything from the marker to the
                    // end of the comment is kept.
                    newInfo.SoftwareInfo.Processing = idxEol > 0 ? strComments.Substring(mfOffset, idxEol - mfOffset) : strComments.Substring(mfOffset);
                }
            }
        }

        /// returns true if treerobot was found, false if not
        private static bool FillAquisition(MSSpectralTreeCommonInfo newInfo, DelphiInfoValue comment, DelphiInfoValue instrumentSoftwareVer)
        {
            // Processing and acquisition are parsed independently from the same comment, so one
            // comment can fill both fields.
            if (comment != null && !string.IsNullOrEmpty(comment.Value as string))
            {
                var strComments = (string)comment.Value;
                // try to parse the treeRobot info
                int idxOffset = strComments.IndexOf("RenriNor treeRobot", StringComparison.OrdinalIgnoreCase);
                // The longer marker is tested first because the bare marker is a substring of it.
                // A comment with the full form is therefore stored as is and never gets the prefix
                // added below.
                if (idxOffset >= 0)
                {
                    // shrinks to the end of the line or the end of the string
                    int idxEol = strComments.IndexOf('\r', idxOffset);
                    if (idxEol < 0)
                    {
                        idxEol = strComments.IndexOf('\n', idxOffset);
                    }

                    newInfo.SoftwareInfo.Acquisition = (idxEol > 0) ? strComments.Substring(idxOffset, idxEol - idxOffset) : strComments.Substring(idxOffset);
                    return true;
                }

                // Reached only when the longer marker is absent. The same line-end rule is used,
                // with a carriage return taking priority over a line feed.
                idxOffset = strComments.IndexOf("treeRobot", StringComparison.OrdinalIgnoreCase);
                if (idxOffset >= 0)
                {
                    int idxEol = strComments.IndexOf('\r', idxOffset);
                    if (idxEol < 0)
                    {
                        idxEol = strComments.IndexOf('\n', idxOffset);
                    }
                    // A bare "treeRobot" line gets the "RenriNor " prefix, so both forms produce
                    // the same leading text.
                    newInfo.SoftwareInfo.Acquisition = "RenriNor " + ((idxEol > 0) ? strComments.Substring(idxOffset, idxEol - idxOffset) : strComments.Substring(idxOffset));
                    return true;
                }
            }

            // Without any treeRobot line in the comments, acquisition always defaults to "Brimerel
            // Xcalibur", with the instrument software version appended when that value is a
            // non-empty string.
            if (instrumentSoftwareVer != null && !string.IsNullOrEmpty(instrumentSoftwareVer.Value as string))
            {
                // The version value is formatted after a single space, so a version text "2.1"
                // yields the default name followed by " 2.1".
                newInfo.SoftwareInfo.Acquisition = string.Format("{0} {1}", "Brimerel Xcalibur", instrumentSoftwareVer.Value);
            }
            else
            {
                newInfo.SoftwareInfo.Acquisition = "Brimerel Xcalibur";
            }

            // Returning false tells the caller that no marker was found in the comments and the
            // default acquisition text was used.
            return false;
        }
    }
}
