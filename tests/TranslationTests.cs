/*
 * Checks that TranslationManager.GetString returns text for enum and numeric ids and returns empty
 * text for an unknown id. It also checks placeholder markers and how LangIniParser.GetLang maps an
 * LCID to a section name.
 */
using System;
using System.Linq;
using Rebecca;
using Rebecca.Managers.Language;
using Xunit;

// TranslationManager's string table and LangIniParser's language sections, both read from the
// resources shipped inside Rebecca. LogManager logs on every call, so these share the Global collection.
[Collection("Global")]
public class TranslationTests
{
    [Fact]
    public void EveryEnumIdResolvesToText()
    {
        // Convert.ToInt32 turns each boxed enum value into its integer, so members of all four
        // enums share one id list.
        var ids = new[] { typeof(E_LID), typeof(E_TRS_INDEX), typeof(StringId), typeof(StringResources.Id) }
            .SelectMany(t => Enum.GetValues(t).Cast<object>().Select(Convert.ToInt32)).ToList();
        Assert.All(ids, id => Assert.NotEqual("", TranslationManager.GetString(id)));
        // Fails if any two members across the four enums share an integer, even aliases within one
        // enum.
        Assert.Equal(ids.Count, ids.Distinct().Count());
    }

    [Theory]
    [InlineData(5)]
    [InlineData(412)]
    [InlineData(1600)]
    public void NumericIdResolvesToText(int id) => Assert.NotEqual("", TranslationManager.GetString(id));

    /// <summary>
    /// 99999 stands for an id outside the table; the expected result is empty text, not an
    /// exception.
    /// </summary>
    [Fact]
    public void UnknownIdGivesEmptyString() => Assert.Equal("", TranslationManager.GetString(99999));

    // The callers replace "00" (and "01") in these strings.
    [Theory]
    [InlineData(58, "00")]
    [InlineData(305, "00")]
    [InlineData(602, "00")]
    [InlineData(607, "00")]
    [InlineData(609, "00")]
    [InlineData(666, "00")]
    [InlineData(673, "01")]
    [InlineData((int)E_LID.ID_DVD_IS_READY, "00")]
    [InlineData((int)E_LID.ID_PERCENTAGE, "00")]
    [InlineData((int)E_LID.ID_COMPLETE_DVD, "01")]
    [InlineData((int)E_TRS_INDEX.IDX_VERSION_IS_00, "00")]
    [InlineData((int)E_TRS_INDEX.IDX_ITEMS_SELECTED_0001, "01")]
    [InlineData((int)E_TRS_INDEX.IDX_REINSTALL_REPORTS_00, "00")]
    public void PlaceholderIdsHoldThePlaceholder(int id, string placeholder)
    {
        string text = TranslationManager.GetString(id);
        Assert.Contains("00", text);
        // For "01" rows the text must hold both markers; for "00" rows this repeats the check
        // above.
        Assert.Contains(placeholder, text);
    }

    /// <summary>
    /// 0x7FFF is an LCID with no listed section, and the expected result is "US".
    /// </summary>
    [Theory]
    [InlineData(0x409, "US")]
    [InlineData(0x411, "JP")]
    [InlineData(0xC0A, "SP")]
    [InlineData(0x7FFF, "US")]
    public void GetLangFindsTheSectionOfTheLcid(int lcid, string section) => Assert.Equal(section, LangIniParser.GetLang(lcid));
}
