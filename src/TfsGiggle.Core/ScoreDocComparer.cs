using System.Collections.Generic;
using Lucene.Net.Search;

namespace TfsGiggle.Core
{
    /// <summary>
    /// Compares two hits by their score.
    /// </summary>
    internal sealed class ScoreDocComparer : IComparer<ScoreDoc>
    {
        public int Compare(ScoreDoc x, ScoreDoc y)
        {
            return x.Score.CompareTo(y.Score);
        }
    }
}
