/*
 * Status codes for online users; Logout makes SetUserStatus remove the user.
 */
namespace GALBERIX.Monitoring.Utility.Security
{
    public enum UserStatus
    {
        Logout = -1,
        UnLock = 0,
        Lock = 1
    }
}
