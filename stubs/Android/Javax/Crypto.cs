// Stand-in of Javax.Crypto: imported by the app, nothing of it is called.
namespace Javax.Crypto
{
    public class BadPaddingException : Java.Security.GeneralSecurityException { }
}
