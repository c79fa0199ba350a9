using Xunit;

namespace Spedice.Tests
{
    [Collection("app")]
    public class StartTests
    {
        readonly AppFixture app;
        public StartTests(AppFixture app) { this.app = app; }

        [Fact]
        public void LauncherOpensMainActivityWithTheLoginDialog()
        {
            Assert.StartsWith("== MainActivity", app.FirstScreen);
            Assert.Contains("loginridic_btnPrihlasit: Button \"PŘIHLÁSIT\"", app.FirstScreen);
            Assert.Contains("menu_log_odhlaseni_ridice", Device.Phone2User.Do("menu"));
        }
    }
}
