using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.InstallScriptExecutor
{
    [TestClass]
    public class ProgramTests
    {
        [TestMethod]
        public void FewerThanSevenArgumentsReturnMinus100()
        {
            Assert.AreEqual(-100, global::InstallScriptExecutor.Program.Main(new[] { "1", "x" }));
        }
    }
}
