/*
 * Categorises errors: none, a Lucene parse exception, or an unknown one.
 */
namespace TfsGiggle.Core
{
    public enum ErrorType
    {
        None,
        LuceneParseException,
        UnknownException
    }
}
