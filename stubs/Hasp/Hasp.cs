// Stand-in for the Sentinel HASP runtime API (namespace Aladdin.HASP): no dongle can be attached here, so every
// login and every query answers that no key is attached (HaspNotFound), and the files of a key that never logged
// in answer that the key is logged out.
namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk = 0,
        AlreadyLoggedOut = 3,
        HaspNotFound = 7,
        HaspDllNotFound = 400,
        HaspDllBroken = 401
    }

    public enum HaspFileId
    {
        ReadWrite = 0xfff4
    }

    public class Hasp
    {
        public HaspStatus Login(string vendorCode)
        {
            return HaspStatus.HaspNotFound;
        }

        public HaspStatus Logout()
        {
            return HaspStatus.AlreadyLoggedOut;
        }

        public HaspFile GetFile(HaspFileId fileId)
        {
            return new HaspFile();
        }

        public static HaspStatus GetInfo(string scope, string format, string vendorCode, ref string info)
        {
            info = null;
            return HaspStatus.HaspNotFound;
        }
    }

    public class HaspFile
    {
        public HaspStatus FileSize(ref int size)
        {
            size = 0;
            return HaspStatus.AlreadyLoggedOut;
        }

        public HaspStatus Read(byte[] buffer, int offset, int length)
        {
            return HaspStatus.AlreadyLoggedOut;
        }

        public HaspStatus Write(byte[] buffer, int offset, int length)
        {
            return HaspStatus.AlreadyLoggedOut;
        }
    }
}
