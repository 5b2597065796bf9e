/*
 * Pairs a paragraph's ordered text runs with one shared format.
 */
using Briraria.Delo.Srch.Reports.Documents;

namespace Briraria.Delo.Srch.Reports.DocumentFragments
{
    public sealed record ParagraphBlock(
        IReadOnlyList<TextFragment> Runs,
        ParagraphFragment           Format);
}
