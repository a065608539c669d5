/*
 * Loads and saves the synonym rules file in the public documents folder as one serialized
 * DataRules. Reading never lets an exception escape. A missing, blank, unreadable or malformed
 * file gives a new DataRules whose lists are all null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace RenriNor.MassFrontier.CommonInfo.CuratorContributorSettings
{
  public static class SynonymsSettings
  {
    public const string SynonymRulesFileName = @"\RenriNor\Mass Frontier\8.0.0\ContributorsAndCurators\SynonymRules.xml";

    public static string GetRulesPath()
    {
      return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + SynonymRulesFileName;
    }

    /// <summary>
    /// A missing file is traced as an error here, whereas the contributor and curator readers only
    /// trace a warning for it.
    /// </summary>
    public static DataRules GetSynonymRules()
    {
      var fileInfo = new FileInfo(GetRulesPath())
        ;
      if (fileInfo.Exists)
      {
        try
        {
          return ReadFileInfo(fileInfo);
        }
        catch (Exception e)
        {
          Trace.TraceError(e.ToString());
          return new DataRules();
        }
      }
      else
      {
        Trace.TraceError("Aplication doesnt contains '{0}' file in {1} directory", GetRulesPath(), AppAssembly.Directory);
        return new DataRules();
      }

    }

    /// <summary>
    /// Catches its own exceptions as well, so the catch in GetSynonymRules is reached only if
    /// something outside this method throws.
    /// </summary>
    private static DataRules ReadFileInfo(FileInfo fileInfo)
    {
      try
      {
        var fileText = File.ReadAllText(fileInfo.FullName);
        if (string.IsNullOrWhiteSpace(fileText))
        {
          return new DataRules();
        }
        return Serializer.Deserialize<DataRules>(fileText);
      }
      catch (Exception e)
      {
        Trace.TraceError(e.ToString());
        return new DataRules();
      }
    }

    /// <summary>
    /// Errors are traced and swallowed, unlike SaveContributors, which rethrows. The folder is not
    /// created here, so it must already exist for the write to succeed.
    /// </summary>
    public static void SaveSynonymRules(DataRules rules)
    {
      var fileInfo = new FileInfo(GetRulesPath());
      var background = new object();
      try
      {
        lock (background)
        {
          var result = Serializer.Serialize(rules);
          File.WriteAllText(fileInfo.FullName, result);
        }
      }
      catch (Exception e)
      {
        Trace.TraceError(e.ToString());
      }
    }


  }
}
