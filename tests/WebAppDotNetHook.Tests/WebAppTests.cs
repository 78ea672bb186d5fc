using Xunit;

namespace UiPath.WebAppDotNetHook.Tests
{
    public class WebAppTests
    {
        [Fact]
        public void ProductVersionIsReadFromTheVersionResource()
        {
            Assert.Equal("23_4_81_50665", Product.Version);
        }

        [Fact]
        public void BrowserIdThatIsNotANumberFails()
        {
            FindBrowserResultCode code = Ui.Run(() => WebApp.CreateInstance().FindBrowserFromId("browser", out _));

            Assert.Equal(FindBrowserResultCode.Fail, code);
        }
    }
}
