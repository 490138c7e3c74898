using Launcher;
using Xunit;

namespace AutoBlock.Tests;

public class RectBlockTests
{
    // BlockWindow outlives a mission, so each test blocks later in its mission than the one before.
    private static int _missionStart;

    /// <summary>
    /// A mission where the player, holding a two-handed sword, changed block direction on the last frame.
    /// </summary>
    private static Game BlockWith(string weapon)
    {
        var game = Play.Start();
        game.Defend("weapon " + weapon, "tick " + (_missionStart += 10));
        game.Defend("keys defend");
        game.Defend();
        return game;
    }

    [Fact]
    public void MissileFromTheFrontJustAfterABlockChangeDoesNoDamage()
    {
        Assert.Equal("damage 0", BlockWith("TwoHandedSword").Run("hit missile 0 10 1.5 40"));
    }

    [Fact]
    public void TheWindowEndsAfterAFifteenthOfASecondAndOpensOnlyOnAChange()
    {
        var game = BlockWith("TwoHandedSword");
        game.Run("tick 0.14");
        Assert.Equal("damage 0", game.Run("hit missile 0 10 0 40"));
        game.Run("tick 0.02");
        Assert.Equal("damage 40", game.Run("hit missile 0 10 0 40"));
        game.Run("tick 1");
        Assert.Equal("damage 40", game.Run("hit missile 0 10 0 40"));
    }

    [Fact]
    public void OnlyMissilesWithinSixtyDegreesOfTheLookAreBlocked()
    {
        var game = BlockWith("TwoHandedSword");
        Assert.Equal("damage 0", game.Run("hit missile 8.2 5.7 0 40"));
        Assert.Equal("damage 40", game.Run("hit missile 9.1 4.2 0 40"));
        Assert.Equal("damage 40", game.Run("hit melee 0 10 0 40"));
    }

    [Fact]
    public void OtherWeaponsOpenNoWindow()
    {
        Assert.Equal("damage 40", BlockWith("OneHandedSword").Run("hit missile 0 10 0 40"));
    }
}
