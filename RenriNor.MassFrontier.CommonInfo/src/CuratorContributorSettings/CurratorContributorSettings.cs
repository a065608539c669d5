/*
 * Loads and saves the contributor and curator lists as XML files under the machine-wide public
 * documents folder, and picks out the entries flagged as default. GetContributors and GetCurrators
 * read a file through Serializer.Deserialize. SaveContributors and SaveCurrators write through
 * Serializer.Serialize after creating the folder if needed. The GetDefault methods filter the
 * loaded lists by IsDefault and convert the entries back to their base types. AppAssembly supplies
 * the directory shown in the missing-file warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenriNor.MassFrontier.CommonInfo.SpectralTree;
using RenriNor.MassFrontier.XmlMetaData;
using System.IO;
using System.Diagnostics;

namespace RenriNor.MassFrontier.CommonInfo.CuratorContributorSettings
{

  public static class CurratorContributorSettings
  {
    /// <summary>
    /// Appended directly to the CommonDocuments folder path, so it must keep its leading backslash
    /// for the result to be a valid absolute path to the curator file.
    /// </summary>
    public const string CurratorListSettingFileName = @"\RenriNor\Mass Frontier\8.0.0\ContributorsAndCurators\CuratorList.xml";
    public const string ContributorsListSettingFileName = @"\RenriNor\Mass Frontier\8.0.0\ContributorsAndCurators\ContributorList.xml";

    #region info sources

    public static string GetCurratorPath()
    {
      return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + CurratorListSettingFileName;
    }
    public static string GetContributorPath()
    {
      return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + ContributorsListSettingFileName;
    }
    /// <summary>
    /// Returns a plain ContributorInfoGroup copy of the first contributor whose IsDefault is set,
    /// or null when none is flagged. If GetContributors returns null after a read error,
    /// FirstOrDefault throws inside the try; that is traced and also ends in null.
    /// </summary>
    public static ContributorInfoGroup GetDefaultContributor()
    {
      try
      {
        var first = GetContributors().FirstOrDefault(group=>group.IsDefault);
        return first != null ? ExtendedContributorInfoGroup.GetContributorInfoGroup(first) : null;
      }
      catch (Exception e)
      {
        Trace.TraceError(e.ToString());
        return null;
      }
    }
    /// <summary>
    /// Unlike the contributor case, every curator flagged IsDefault is added, in file order, each
    /// converted to a plain CuratorInfoItem. With none flagged the result is an empty group rather
    /// than null. Null comes back only when an exception is caught, including one caused by a null
    /// list from GetCurrators.
    /// </summary>
    public static CuratorGroup GetDefaultCurators()
    {
      try
      {
        var first = GetCurrators().Where(group => group.IsDefault);
        var curatorGroup = new CuratorGroup();
        foreach (var curatorInfoItem in first)
        {
          curatorGroup.Values.Add(
            ExtendedCuratorInfoItem.GetCuratorInfoItem(curatorInfoItem));
        }
        return curatorGroup;
      }
      catch (Exception e)
      {
        Trace.TraceError(e.ToString());
        return null;
      }
    }
    /// <summary>
    /// A missing file or whitespace-only content yields an empty list, while a caught read or XML
    /// error is traced and yields null, so callers must tell the two apart.
    /// </summary>
    public static List<ExtendedContributorInfoGroup> GetContributors()
    {
      var fileInfo = new FileInfo(GetContributorPath());
      if (fileInfo.Exists)
      {
        try
        {
          var fileText = File.ReadAllText(fileInfo.FullName);
          if (string.IsNullOrWhiteSpace(fileText))
          {
            return new List<ExtendedContributorInfoGroup>();
          }
          return Serializer.Deserialize<List<ExtendedContributorInfoGroup>>(fileText);
        }
        catch (Exception e)
        {
          Trace.TraceError(e.ToString());
          return null;
        }
      }
      else
      {
        Trace.TraceWarning("Aplication doesnt contains '{0}' file in {1} directory", GetContributorPath(), AppAssembly.Directory);
        return new List<ExtendedContributorInfoGroup>();
      }

    }
    /// <summary>
    /// Same contract as GetContributors: an empty list when the file is absent or blank, and null
    /// after a caught read or parse failure.
    /// </summary>
    public static List<ExtendedCuratorInfoItem> GetCurrators()
    {
      var fileInfo = new FileInfo(GetCurratorPath());
      if (fileInfo.Exists)
      {
        try
        {
          var fileText = File.ReadAllText(fileInfo.FullName);
          if (string.IsNullOrWhiteSpace(fileText))
          {
            return new List<ExtendedCuratorInfoItem>();
          }
          return Serializer.Deserialize<List<ExtendedCuratorInfoItem>>(fileText);
        }
        catch (Exception e)
        {
          Trace.TraceError(e.ToString());
          return null;
        }
      }
      else
      {
        Trace.TraceWarning("Aplication doesnt contains '{0}' file in {1} directory", GetCurratorPath(), AppAssembly.Directory);
        return new List<ExtendedCuratorInfoItem>();
      }
    }
    /// <summary>
    /// Serializes the whole list and overwrites the contributor file, creating its folder first
    /// when needed. Any error is traced and then rethrown, so callers see the failure.
    /// </summary>
    public static void SaveContributors(List<ExtendedContributorInfoGroup> items)
    {
      var fileInfo = new FileInfo(GetContributorPath());
      var background = new object();
      try
      {
        lock (background)
        {
          // Serialization runs before the folder or file is touched, so a serialization error
          // leaves the existing file unchanged.
          var result = Serializer.Serialize(items);
          CreateFolderIfNotExist(fileInfo.FullName);
          File.WriteAllText(fileInfo.FullName, result);
        }
      }
      catch (Exception e)
      {
        Trace.TraceError(e.ToString());
        throw;
      }
    }
    /// <summary>
    /// Path.GetDirectoryName returns null for a root path, in which case nothing is created.
    /// Directory.CreateDirectory also creates any missing intermediate folders of the nested
    /// settings path.
    /// </summary>
    private static void CreateFolderIfNotExist(string path)
    {
      var directoryName = Path.GetDirectoryName(path);
      if (directoryName == null || Directory.Exists(directoryName)) return;
      Directory.CreateDirectory(directoryName);
    }
    /// <summary>
    /// Counterpart of SaveContributors for the curator file, with the same folder creation and the
    /// same trace-and-rethrow behavior.
    /// </summary>
    public static void SaveCurrators(List<ExtendedCuratorInfoItem> items)
    {
      var fileInfo = new FileInfo(GetCurratorPath());
      var background = new object();
      try
      {
        lock (background)
        {
          var result = Serializer.Serialize(items);
          CreateFolderIfNotExist(fileInfo.FullName);
          File.WriteAllText(fileInfo.FullName, result);
        }
      }
      catch (Exception e)
      {
        Trace.TraceError(e.ToString());
        throw;
      }

    }

    #endregion

  }

  public static class AppAssembly
  {
    /// <summary>
    /// Gets the directory of the executing assembly
    /// </summary>
    public static string Directory
    {
      get
      {
        // CodeBase is a file URI and UriBuilder.Path keeps it percent-escaped. It is unescaped,
        // for example %20 back to a space, before the file name is stripped to leave the folder.
        var dir = new System.UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
        return System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(dir.Path));
      }
    }
  }
  public static class Serializer
  {
    /// <summary>
    /// Uses an XmlReader that prohibits DTDs and has no resolver, so a document carrying a DTD
    /// throws XmlException instead of being read. The 'as T' cast gives null if the deserialized
    /// object is not a T.
    /// </summary>
    public static T Deserialize<T>(string s) where T : class
    {
      var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
      var settings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null };
      using (TextReader reader = new StringReader(s))
      using (var xmlReader = System.Xml.XmlReader.Create(reader, settings))
        return serializer.Deserialize(xmlReader) as T;
    }
    /// <summary>
    /// Writes the XML to a memory stream, rewinds it and reads it back as text. The stream variable
    /// is cleared once the StreamReader owns it, because disposing the reader also disposes the
    /// stream. The finally block therefore disposes the stream only if the reader was never
    /// created.
    /// </summary>
    public static string Serialize<T>(T data)
    {
      MemoryStream stream = null;
      try
      {
        var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
        stream = new MemoryStream();
        serializer.Serialize(stream, data);
        stream.Seek(0, SeekOrigin.Begin);
        using (var sr = new StreamReader(stream))
        {
          stream = null;
          return sr.ReadToEnd();
        }
      }
      finally
      {
        if (stream != null) stream.Dispose();
      }
    }
  }
}
