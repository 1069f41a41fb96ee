using System.Linq;
using UnityEngine;
using Xunit;

// The player the level set-up creates, and its rules run from the game's own calls.
public class PlayerTests
{
    static PTTRPlayer PlayLevel(int levelPosition, string scene, string modifierToggle)
    {
        Game.ToMainMenu();
        Object.FindObjectOfType<FinalMenuMainMenu>().ScenariosSolo();
        var menu = Object.FindObjectOfType<FinalMenuScenarios>();
        ScenarioJobTests.ScrollTo(menu.levelScroller, levelPosition);
        ScenarioJobTests.ScrollTo(menu.modeScroller, 0);
        EngineLoop.RunFrames(5);
        if (modifierToggle != null)
        {
            menu.OpenModifiers();
            Object.FindObjectsOfType<ModifierToggle>().Single(t => t.name == modifierToggle).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
            menu.CloseModifiers();
        }
        menu.Play();
        Assert.True(Game.RunUntil(() => Game.Scene == scene && !NetSceneManager.BeginningLevel, 1500));
        var player = Object.FindObjectOfType<PTTRPlayer>();
        Assert.Same(player, CharacterManager.player);
        Assert.Same(player, EntityManager.MainPlayer);
        Assert.Same(player.GetComponent<CapsuleCollider>(), EntityManager.MainPlayerCollider);
        return player;
    }

    // An enemy standing at `distance` in front of (or behind, if negative) the player, facing it or away.
    static Transform Attacker(PTTRPlayer player, float distance, bool facingPlayer)
    {
        var attacker = new GameObject("TestAttacker").transform;
        attacker.position = player.transform.position + player.transform.forward * distance;
        Vector3 toPlayer = player.transform.position - attacker.position;
        toPlayer.y = 0f;
        attacker.rotation = Quaternion.LookRotation(facingPlayer ? toPlayer : -toPlayer);
        return attacker;
    }

    [Fact]
    public void PlayerHitsScaleByClassAndItemsAndAHazardKillsItForGood()
    {
        try
        {
            var player = PlayLevel(0, "BikerBar", "Toggle-Brawler");
            Assert.Equal(PTTRPlayer.PlayerClass.Brawler, player.playerClass);
            Assert.Equal(1f, player.health);

            // A melee hit from the front costs damage / the class's health multiplier (Brawler 1.25).
            Assert.True(player.GetPunched(Attacker(player, 1f, true), 0.5f, 1f, 1.5f, null, Vector3.zero, 255, 5f, null));
            Assert.Equal(0.6f, player.health, 4);
            // Out of reach, or from an enemy facing away, the blow misses.
            Assert.False(player.GetPunched(Attacker(player, 3f, true), 0.5f, 1f, 1.5f, null, Vector3.zero, 255, 5f, null));
            Assert.False(player.GetPunched(Attacker(player, 1f, false), 0.5f, 1f, 1.5f, null, Vector3.zero, 255, 5f, null));
            Assert.Equal(0.6f, player.health, 4);
            // A steel back halves a blow from behind.
            player.AddItem(Beneath.Item.SteelBack);
            Assert.True(player.GetPunched(Attacker(player, -1f, true), 0.5f, 1f, 1.5f, null, Vector3.zero, 255, 5f, null));
            Assert.Equal(0.4f, player.health, 4);

            // A fire zone burns at most once a second, unscaled by class, and records its death.
            var fire = new GameObject("TestFire").AddComponent<FireZoneConstantDamage>();
            fire.damage = 0.25f;
            fire.DoDamage(player);
            fire.DoDamage(player);
            Assert.Equal(0.15f, player.health, 4);
            Assert.False(player.IsDead() || GameManager.IsDead);
            EngineLoop.RunFrames(61);
            fire.DoDamage(player);
            Assert.True(player.IsDead() && GameManager.IsDead);
            Assert.Equal(PTTRPlayer.DeathMethod.Fire, player.deathMethod);
            // The dead take no more blows, and keep their cause of death.
            Assert.False(player.GetPunched(Attacker(player, 1f, true), 0.5f, 1f, 1.5f, null, Vector3.zero, 255, 5f, null));
            Assert.Equal(PTTRPlayer.DeathMethod.Fire, player.deathMethod);
        }
        finally
        {
            LevelModifiers.ClearModifiers();
        }
        Game.ToMainMenu();
    }

    [Fact]
    public void SpectresSpeedPowerPlaysTheHandsFasterUntilItEnds()
    {
        try
        {
            var player = PlayLevel(0, "BikerBar", "Toggle-Spectre");
            Assert.Equal(PTTRPlayer.PlayerClass.Spectre, player.playerClass);
            var hands = player.GetComponent<WeaponAttack>().handsAnimator;
            player.PickupPower();
            player.Power1();
            Assert.True(player.speedPowerTime > 0f);
            EngineLoop.RunFrames(2);
            Assert.Equal(1.6f, hands.speed);
            Assert.True(Game.RunUntil(() => !(player.speedPowerTime > 0f), 700));
            EngineLoop.RunFrame();
            Assert.Equal(1f, hands.speed);
        }
        finally
        {
            LevelModifiers.ClearModifiers();
        }
        Game.ToMainMenu();
    }

    [Fact]
    public void PlayerPowerMeterPaysForBerserkWhoseRageRunsInRealTimeAndKicksRefillWithStamina()
    {
        var player = PlayLevel(6, "Sandbox", null);
        Assert.Equal(PTTRPlayer.PlayerClass.Default, player.playerClass);
        // A kick that knocks down empties the cooldown; it refills at half a bar a second, faster with a stamina boost.
        player.kickCooldown = 0f;
        EngineLoop.RunFrames(60);
        Assert.InRange(player.kickCooldown, 0.49f, 0.51f);
        player.PickupStaminaBoost();
        player.kickCooldown = 0f;
        EngineLoop.RunFrames(60);
        Assert.InRange(player.kickCooldown, 0.565f, 0.585f);

        // Power: a pickup gives one tier (20); Berserk (the second power) needs 40.
        player.PickupPower();
        player.Power2();
        Assert.False(player.raging);
        Assert.Equal(20f, player.power);
        // Kills give power, half as much again with Power Hungry; the meter stops at 60.
        player.AddItem(Beneath.Item.PowerHungry);
        player.AddSpecial(10f, true);
        Assert.Equal(35f, player.power);
        player.AddSpecial(30f, false);
        Assert.Equal(60f, player.power);

        player.Power2();
        Assert.True(player.raging);
        Assert.Equal(20f, player.power);
        Assert.Equal(0.2f, Time.timeScale);
        // No other power while one is running, though the meter would pay for it.
        player.Power1();
        Assert.Equal(20f, player.power);
        // Rage fills in half a second of real time despite the slow motion, and the power ends after ten, the slow motion with it.
        Assert.True(Game.RunUntil(() => player.rageIntensity >= 1f, 35));
        Assert.True(Game.RunUntil(() => !player.raging, 600));
        Assert.Equal(1f, Time.timeScale);
        EngineLoop.RunFrame();
        Assert.True(player.CanDoPower1());
        Game.ToMainMenu();
    }
}
