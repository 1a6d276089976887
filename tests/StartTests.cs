using Xunit;

namespace VALLEMEX.Tests
{
    public class StartTests
    {
        [Fact]
        public void TypedCallInTheWindowReachesTheDevice()
        {
            using (TestDevice device = new TestDevice())
            {
                Assert.True(App.WebView.Call("webToApp(0xfe)"));
                Assert.True(device.WaitFor(0xA5, 0x5A, 0x05, 0x00, 0x04, 0x00, 0x01, 0x05));
            }
        }
    }
}
