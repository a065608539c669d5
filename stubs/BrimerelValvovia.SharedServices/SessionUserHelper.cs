// Stand-in for the vendor's session-user helper. Impersonating the Windows session user has no meaning on
// this platform, so the call does nothing.
namespace BrimerelValvovia.SharedServices
{
    public class SessionUserHelper
    {
        public void ImpersonateAsSessionUser()
        {
        }
    }
}
