using Android.StandIn;
using Spedice.Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Spedice.Tests
{
    /// <summary>
    /// One phone and one server for the whole run, as on a real device: the server stand-in is
    /// hosted in this process on a fresh data folder, the phone gets a fresh device folder, and
    /// the app is started once from its launcher. Runs inside stubs/netns.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public string FirstScreen { get; }
        Microsoft.AspNetCore.Builder.WebApplication server;
        readonly string serverData;

        public AppFixture()
        {
            string root = Path.Combine(Path.GetTempPath(), "spedice-tests-" + Guid.NewGuid().ToString("N"));
            serverData = Path.Combine(root, "server");
            StartServer();
            Phone.DataDir = Path.Combine(root, "device");
            FirstScreen = Phone2User.Start();
        }

        public void Dispose() => StopServer();

        /// <summary>The company's servers go down (no connection for the app) …</summary>
        public void StopServer() => server.StopAsync().GetAwaiter().GetResult();

        /// <summary>… and come back with the data they had.</summary>
        public void StartServer()
        {
            server = SpediceServer.Build(new[] { "--data", serverData });
            server.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>Asks the server stand-in's dispatcher endpoints (/standin/…); returns the body.</summary>
        public string Dispatcher(HttpMethod method, string path, string json = null)
        {
            using var http = new HttpClient();
            var request = new HttpRequestMessage(method, "https://primary.example/standin/" + path);
            if (json != null) request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            var response = http.Send(request);
            return new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
        }

        /// <summary>One device command (see Phone2User.Help); returns the screen after it.</summary>
        public string Do(string command) => Phone2User.Do(command);

        /// <summary>Back to MainActivity with no dialog or popup open, whatever the test before left.</summary>
        public string Reset()
        {
            Phone.WaitIdle();
            Phone.Invoke(() =>
            {
                Android.Widget.PopupMenu.Current?.Dismiss();
                List<Android.App.Dialog> open;
                lock (Phone.Dialogs) open = Phone.Dialogs.ToList();
                open.ForEach(d => d.Dismiss());
                foreach (var a in Phone.Activities.Reverse().TakeWhile(a => a is not MainActivity)) a.Finish();
            });
            Phone.WaitIdle();
            return Phone.Screen();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
