/*
 * Tests CultureHelper's lookups with the English culture set first. Translate maps a resource key
 * to its text and returns unknown input unchanged. TranslateToKey maps shown text back to its key
 * and also returns unknown text as is.
 */
using mdaTool;
using Xunit;

namespace mdaTool.Tests
{
    public class CultureHelperTests
    {
        [Fact]
        public void TranslateLooksUpKeysAndFallsBackToTheKey()
        {
            CultureHelper.SetCulture("en");
            Assert.Equal("en", CultureHelper.GetCultureName());
            Assert.Equal("All", CultureHelper.Translate("Tree_All"));
            Assert.Equal("out of", CultureHelper.Translate("out of"));
        }

        [Fact]
        public void TranslateToKeyFindsTheKeyOfAShownText()
        {
            Assert.Equal("Tree_Uncategorized", CultureHelper.TranslateToKey(CultureHelper.Translate("Tree_Uncategorized")));
            Assert.Equal("Lobby", CultureHelper.TranslateToKey("Lobby"));
        }
    }
}
