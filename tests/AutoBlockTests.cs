/*
 * Runs the auto block module inside the launcher's Game and checks which defend direction the
 * player ends up with under each config setting. Tests feed Game.Run command lines to place
 * enemies and hold keys. They read the direction back from Defend, or the whole frame line for the
 * dodge and look assists. The JSON config at Play.ConfigPath is rewritten while a game runs.
 * HotKeyManager, Input.KeysDown and Agent.Main are static: all tests share them, and each new Game
 * sets them again.
 */
using System.IO;
using Launcher;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace AutoBlock.Tests;

public class AutoBlockTests
{
    // An enemy 2 m ahead, half way through a left swing, which is met with DefendRight.
    private const string LeftSwing = "enemy 0 2 left release 0.5 100 90 80";

    [Fact]
    public void LoadWritesDefaultConfigWhenMissingAndReadsAnExistingOne()
    {
        // File.Delete does nothing when no file is there, so Load is sure to meet a missing config
        // and write these defaults.
        File.Delete(Play.ConfigPath);
        new Game().Load(Play.AutoBlockDir);
        Assert.Equal("{\"UseAutoBlock\":true,\"AutoBlockStyle\":\"Auto\",\"AutoBlockRange\":7,\"AutoBlockAngle\":25,"
            + "\"UseAutoBlockDodge\":false,\"UseAutoBlockDirectionAssist\":false}", File.ReadAllText(Play.ConfigPath));

        // Range 1 leaves the 2 m enemy unblocked, which shows that a config already on disk is
        // read and not replaced by the defaults.
        Assert.Equal("none", Play.Start("\"AutoBlockRange\":1").Defend(LeftSwing));
    }

    [Fact]
    public void EditedConfigTakesEffectOnTheNextFrame()
    {
        var game = Play.Start();
        Assert.Equal("DefendRight", game.Defend(LeftSwing));
        Play.Configure("\"AutoBlockStyle\":\"Off\"");
        Assert.Equal("none", game.Defend());
    }

    [Fact]
    public void UseAutoBlockRemovesAndRestoresThePatches()
    {
        var game = Play.Start();
        Assert.Equal("DefendRight", game.Defend(LeftSwing));
        Play.Configure("\"UseAutoBlock\":false");
        Assert.Equal("none", game.Defend());
        Assert.Equal("DefendLeft", game.Defend("keys defend", "aim left"));
        Play.Configure("\"UseAutoBlock\":true");
        Assert.Equal("DefendRight", game.Defend("keys"));
    }

    [Fact]
    public void AutoBlocksFromThirtyPercentUnlessDefendIsHeld()
    {
        var game = Play.Start();
        // Progress 0.2 is under the 30 percent start, so this swing gets no block, while the 0.5
        // one after it does.
        Assert.Equal("none", game.Defend("enemy 0 2 left release 0.2"));
        Assert.Equal("DefendRight", game.Defend("clear", LeftSwing));
        Assert.Equal("DefendUp", game.Defend("keys defend"));
    }

    [Fact]
    public void FlexibleBlocksOnlyWhileDefendIsHeld()
    {
        var game = Play.Start("\"AutoBlockStyle\":\"Flexible\"");
        Assert.Equal("none", game.Defend(LeftSwing));
        Assert.Equal("DefendRight", game.Defend("keys defend"));
    }

    [Fact]
    public void HoldFollowsTheAttackAfterAResetFrame()
    {
        var game = Play.Start("\"AutoBlockStyle\":\"Hold\"");
        Assert.Equal("none", game.Defend(LeftSwing));
        // The frame on which defend is first held is the reset frame, so its answer is left
        // unchecked.
        game.Defend("keys defend");
        Assert.Equal("DefendRight", game.Defend());
        Assert.Equal("DefendRight", game.Defend("clear", "enemy 0 2 up release 0.1"));
        Assert.Equal("none", game.Defend("clear", "enemy 0 2 up release 0.5"));
        Assert.Equal("DefendUp", game.Defend());
    }

    [Fact]
    public void OnClickBlocksForTheBlockTimingThenHandsBack()
    {
        // Distance 3 and speed 100 give a block timing of 0.76 s.
        var game = Play.Start("\"AutoBlockStyle\":\"OnClick\"");
        Assert.Equal("none", game.Defend("enemy 0 3 left release 0.5 100 100 100"));
        Assert.Equal("DefendRight", game.Defend("keys defend"));
        // The block holds through a tick of 0.75 s, inside the 0.76 s timing, and ends after a
        // further 0.02 s, when the player's DefendUp returns.
        Assert.Equal("DefendRight", game.Defend("tick 0.75"));
        Assert.Equal("DefendUp", game.Defend("tick 0.02"));

        // Empty hands give 0.25 s, from the next click only.
        Assert.Equal("DefendUp", game.Defend("clear", "enemy 0 3 down release 0.5"));
        Assert.Equal("none", game.Defend("keys"));
        Assert.Equal("DefendDown", game.Defend("keys defend"));
        Assert.Equal("DefendDown", game.Defend("tick 0.24"));
        Assert.Equal("DefendUp", game.Defend("tick 0.02"));
    }

    [Fact]
    public void DragLatchesThePlayersDirectionAfterAResetFrame()
    {
        var game = Play.Start("\"AutoBlockStyle\":\"Drag\"");
        game.Defend("keys defend", "aim left");
        Assert.Equal("DefendLeft", game.Defend());
        Assert.Equal("none", game.Defend("aim down"));
        Assert.Equal("DefendDown", game.Defend());
        Assert.Equal("none", game.Defend("keys"));
    }

    [Fact]
    public void MoveTakesTheDirectionFromTheMovementKeys()
    {
        var game = Play.Start("\"AutoBlockStyle\":\"Move\"");
        game.Defend("keys defend left");
        Assert.Equal("DefendLeft", game.Defend());
        Assert.Equal("none", game.Defend("keys defend back right"));
        Assert.Equal("DefendDown", game.Defend());
        Assert.Equal("DefendDown", game.Defend("keys defend"));
    }

    [Fact]
    public void DodgeAssistMovesThePlayerAwayFromTheSwing()
    {
        // Distance 1.5, length 1 m, speed 90 and progress 0.5 give a dodge of 0.45.
        var game = Play.Start("\"UseAutoBlockDodge\":true");
        game.Run("enemy 0 1.5 left release 0.5 100 90 80");
        // Tick defaults to 0.1 s and the player faces +y, so x moves by -0.45 times 0.1 = -0.045
        // and y by 0.45 times 0.1 = 0.045, printed as -0.05 and 0.05.
        Assert.Equal("time 0.10 defend DefendRight look (0.00, 1.00, 0.00) move (-0.45, 0.45) at (-0.05, 0.05)", game.Run("tick"));
    }

    [Fact]
    public void LookAssistTurnsThePlayerAwayFromTheSwing()
    {
        var game = Play.Start("\"UseAutoBlockDirectionAssist\":true");
        game.Run(LeftSwing);
        // A look x of 0.07 turns the player slightly toward +x, their right, while y still prints
        // as 1.00 and the position stays at zero.
        Assert.Equal("time 0.10 defend DefendRight look (0.07, 1.00, 0.00) move (0.00, 0.00) at (0.00, 0.00)", game.Run("tick"));
    }

    [Fact]
    public void FocusEnemyIsInRangeInTheViewConeReleasingAndFurthestAlong()
    {
        var game = Play.Start();
        Assert.Equal("none", game.Defend("enemy 0 7.5 left release 0.5"));
        // (4.33, 2.5) is 5 m away but about 60 degrees off the +y look, outside the default 25
        // degree cone.
        Assert.Equal("none", game.Defend("clear", "enemy 4.33 2.5 left release 0.5"));
        Assert.Equal("DefendRight", game.Defend("clear", "enemy 1.71 4.7 left release 0.5"));
        Assert.Equal("DefendRight", game.Defend("clear", "enemy 0 0.8 left release 0.5"));
        Assert.Equal("none", game.Defend("clear", "enemy 0 2 left ready 0.5", "enemy 0 2 left quickready 0.5"));
        // Of three releasing swings, the right one at 0.8 is furthest along and is met with
        // DefendLeft, even though it stands further off.
        Assert.Equal("DefendLeft", game.Defend("clear", LeftSwing, "enemy 0 3 right release 0.8", "enemy 0 2 up release 0.6"));
    }

    [Fact]
    public void SettingsKeepTheirValueOnBadInput()
    {
        var game = Play.Start("\"AutoBlockRange\":\"1\"");
        Assert.Equal("none", game.Defend(LeftSwing));
        // The trailing comma makes the file bad JSON, so the range of 1 stays.
        Play.Configure("{\"AutoBlockRange\":7,}", raw: true);
        Assert.Equal("none", game.Defend());
        Play.Configure("\"AutoBlockRange\":7,\"UseAutoBlock\":\"no\"");
        Assert.Equal("DefendRight", game.Defend());
        Play.Configure("\"AutoBlockStyle\":\"Sideways\"");
        Assert.Equal("none", game.Defend());
    }

    [Fact]
    public void ACombatCategoryWithoutDefendLeavesDefendUnheld()
    {
        var game = Play.Start();
        var combat = new GameKeyContext("CombatHotKeyCategory");
        combat.RegisteredGameKeys.Add(new GameKey(0, "Up", InputKey.W));
        // The same id replaces the category that Game registered, but Game's InputContext keeps
        // its first category object. Only code that looks the category up through HotKeyManager
        // sees the one without Defend, and each later Game registers the full category again.
        HotKeyManager.RegisterCategory(combat);
        Assert.Equal("DefendRight", game.Defend(LeftSwing, "keys defend"));
    }
}
