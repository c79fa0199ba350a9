// Stand-in of Org.Json: imported by the app, nothing of it is called.
namespace Org.Json
{
    public class JSONException : Java.Lang.Exception
    {
        public JSONException(string message) : base(message) { }
    }
}
