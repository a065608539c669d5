/*
 * Checks that a RecentFileEntry, built fresh before each test, reports a non-null path for its
 * recent-file list; the path's value itself is not examined.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using BrimerelValvovia.UIComponents.Classes;

namespace LibrarySearchUnitTests
{
  [TestClass]
  public class RecentFileEntryTests
  {
    private RecentFileEntry recentFileEntry;

    [TestInitialize]
    public void Initialize()
    {
      this.recentFileEntry = new RecentFileEntry();
    }

    /// <summary>
    /// Verify GetRecentFileListPath()
    /// </summary>
    [TestMethod]
    public void VerifyGetRecentFileListPath()
    {
      Assert.IsNotNull(this.recentFileEntry.GetRecentFileListPath());
    }
  }
}
