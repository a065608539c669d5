/*
 * Smoke test that passes as long as ImpersonateAsSessionUser runs on a new SessionUserHelper
 * without throwing.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using BrimerelValvovia.SharedServices;

namespace LibrarySearchUnitTests
{
	[TestClass]
	public class SessionUserHelperTests
	{
		[TestMethod]
		public void VerifySessionUserHelper_ImpersonateAsSessionUser()
		{
			new SessionUserHelper().ImpersonateAsSessionUser();
			Assert.IsTrue(true);
		}
	}
}
