using VelvoTor.Services;
using Xunit;

namespace VelvoTor.Tests;

public class StringsTests
{
    [Fact]
    public void GetFallsBackFromTheLanguageToFrenchThenToTheKey()
    {
        Assert.Equal("PLAY GAME", Strings.Get("btn_play", "en"));
        Assert.Equal("JUGAR", Strings.Get("btn_play", "es"));
        // The language match is case-sensitive: "EN" falls back to French.
        Assert.Equal("LANCER LE JEU", Strings.Get("btn_play", "EN"));
        Assert.Equal("missing_key", Strings.Get("missing_key", "es"));
    }
}
