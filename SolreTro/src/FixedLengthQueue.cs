/*
 * Keeps at most maxLength element/tag string pairs in insertion order, index 0 oldest and Length -
 * 1 newest, dropping the oldest when a new pair would exceed the limit. The three-argument Add can
 * first remove earlier pairs with the same element text.
 */
using System.Collections.Generic;

namespace SolreTro
{
    public class FixedLengthQueue
    {
        private List<string[]> q;
        private int maxLength;

        public int MaxLength
        {
            get { return maxLength; }
        }

        public int Length
        {
            get { return q.Count; }
        }

        public FixedLengthQueue(int maxLength)
        {
            q = new List<string[]>(maxLength);

            this.maxLength = maxLength;
        }

        public void Add(string element, string tag)
        {
            // With maxLength 3 holding A, B, C, adding D drops A and leaves B, C, D.
            if (q.Count >= maxLength)
                q.RemoveAt(0);

            q.Add(new string[2] { element, tag });
        }

        public void Add(string element, string tag, bool allowDuplicate)
        {
            if (!allowDuplicate)
            {
                // Walks backwards, so removing an entry does not skip the one after it.
                for (int i = q.Count - 1; i >= 0; --i)
                {
                    // String == compares content, ordinal and case-sensitive, so "a.jpg" and
                    // "A.jpg" both stay.
                    if (q[i][0] == element)
                        q.RemoveAt(i);
                }
            }

            // Removing duplicates first means re-adding an existing element moves it to the newest
            // end instead of adding a second copy.
            Add(element, tag);
        }

        public string GetElement(int index)
        {
            return q[index][0];
        }

        public string GetTag(int index)
        {
            return q[index][1];
        }

        public void Remove(string element)
        {
            // Builds a new list without every pair whose element matches; tags play no part.
            List<string[]> newQ = new List<string[]>();

            for (int i = 0; i < q.Count; ++i)
            {
                if (q[i][0] != element)
                    newQ.Add(q[i]);
            }

            q = newQ;
        }

        public void Clear()
        {
            q.Clear();
        }
    }
}
