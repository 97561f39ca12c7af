using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;

namespace TfsGiggle.Core
{
    /// <summary>
    /// Breaks source text of any language into its words and numbers (letters, digits and '_'), lower-cased, so that
    /// identifiers, comments, names and ids are found whatever their case.
    /// </summary>
    public sealed class MultiLanguageAnalyzer : Analyzer
    {
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            var tokenizer = new WordTokenizer(reader);
            return new TokenStreamComponents(tokenizer, new LowerCaseFilter(LuceneVersion.LUCENE_48, tokenizer));
        }

        private sealed class WordTokenizer : CharTokenizer
        {
            public WordTokenizer(TextReader reader)
                : base(LuceneVersion.LUCENE_48, reader)
            {
            }

            protected override bool IsTokenChar(int c)
            {
                return char.IsLetterOrDigit((char)c) || c == '_';
            }
        }
    }
}
