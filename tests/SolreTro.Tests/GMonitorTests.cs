using Xunit;

namespace SolreTro.Tests
{
    public class GMonitorTests
    {
        /// <summary>
        /// The monitor list shows Beschreibung, so choosing a presentation monitor must announce it.
        /// </summary>
        [Fact]
        public void ScaledMonitorDescribesItselfAndAnnouncesThePresentationRole()
        {
            var mon = new GMonitor(1920, 1080, 1536, 864, 0, 1920, false, "Monitor 2", "DISPLAY2");
            string changed = null;
            mon.PropertyChanged += (s, e) => changed = e.PropertyName;

            mon.IsPresentationMon = true;

            Assert.Equal(1.25, mon.ScalingFactor);
            Assert.Equal("Beschreibung", changed);
            Assert.Equal("1920 x 1080\r\n125% Skalierung\r\nPräsentationsbildschirm", mon.Beschreibung);
        }
    }
}
