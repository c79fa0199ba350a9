// Stand-in of Xamarin.Android.Net: the Android HTTP handler is .NET's own handler here.
namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : System.Net.Http.HttpClientHandler { }
}
