/*
 * Checks that adding an element again removes all of its earlier entries.
 */
using Xunit;

namespace SolreTro.Tests
{
    public class FixedLengthQueueTests
    {
        [Fact]
        public void AddWithoutDuplicatesRemovesEveryEarlierEntry()
        {
            var q = new FixedLengthQueue(5);
            q.Add("a", "1", true);
            q.Add("a", "2", true);
            // The third add replaces both earlier "a" entries, leaving only the newest tag.
            q.Add("a", "3", false);

            Assert.Equal(1, q.Length);
            Assert.Equal("a", q.GetElement(0));
            Assert.Equal("3", q.GetTag(0));
        }
    }
}
