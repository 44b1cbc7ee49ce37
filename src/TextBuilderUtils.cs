/*
 * Pairs a StringBuilder with an integer counter, both starting empty.
 */
using System.Text;
using SharedUtils;

internal sealed class TextBuilderUtils : BaseUtils
{
    internal StringBuilder Builder;
    internal int Counter;

    internal TextBuilderUtils()
    {
        Builder = new StringBuilder();
        Counter = 0;
    }
}
