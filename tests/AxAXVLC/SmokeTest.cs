using Xunit;
namespace Weldatix.Tests.AxAXVLC
{
    public class SmokeTest
    {
        [Fact]
        public void TitleEventKeepsTitle() => Assert.Equal(3, new global::AxAXVLC.DVLCEvents_MediaPlayerTitleChangedEvent(3).title);
    }
}
