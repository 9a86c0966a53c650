using Xunit;

namespace ATV32SystemServices.Tests
{
    public class LoaderTests
    {
        [Fact]
        public void LoaderGetProtocolIdAnswersIoc()
        {
            object[] reply = TestHost.Build().SystemDevice.ExecuteSynchronousDeviceService("LoaderGetProtocolID");

            Assert.Equal(new object[] { "IOC" }, reply);
        }
    }
}
