using FMRadio.Core;
using Xunit;

namespace FMRadio.Tests
{
    public class MergerTests
    {
        // As DictationSubmit joins them: the dictation through ToDBC, both HTML-encoded.
        [Theory]
        // "could" is missing, "tell" wrong and "big" extra; case, end punctuation and full-width
        // letters do not count.
        [InlineData("excuse me ｙｏｕ　tall me the big way", "Excuse me, could you tell me the way?",
            "<span class=\"right\">Excuse</span> <span class=\"right\">me,</span> <span class=\"wrong\">could</span> <span class=\"right\">you</span> <span class=\"wrong\">tell</span> <span class=\"right\">me</span> <span class=\"right\">the</span> <span class=\"right\">way?</span>")]
        [InlineData("", "Good morning.", "<span class=\"wrong\">Good</span> <span class=\"wrong\">morning.</span>")]
        [InlineData("I'd like tea and cake", "I'd like \"tea\" & cake.",
            "<span class=\"right\">I&#39;d</span> <span class=\"right\">like</span> <span class=\"right\">&quot;tea&quot;</span> <span class=\"wrong\">&amp;</span> <span class=\"right\">cake.</span>")]
        public void MarksEachWordOfTheOrigin(string dictation, string origin, string marked)
        {
            Assert.Equal(marked, new Merger(StringUtil.HtmlEncode(StringUtil.ToDBC(dictation)), StringUtil.HtmlEncode(origin)).merge());
        }
    }
}
