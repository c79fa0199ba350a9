// Stand-in of Java.Util, Java.Security, Java.Text and Java.Math: the app imports them but calls
// nothing of them; one type each keeps the namespaces.
namespace Java.Util
{
    public class MissingResourceException : Java.Lang.Exception { }
}

namespace Java.Security
{
    public class GeneralSecurityException : Java.Lang.Exception { }
}

namespace Java.Security.Cert
{
    public class CertificateException : Java.Security.GeneralSecurityException { }
}

namespace Java.Text
{
    public class ParseException : Java.Lang.Exception { }
}

namespace Java.Math
{
    public sealed class MathContext : Java.Lang.Object { }
}
