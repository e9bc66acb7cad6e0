/*
 * Checks that a delayed activator turns its inactive target on only after its delay has passed
 * once the player's box touches its trigger.
 */
using UnityEngine;
using Xunit;

public class CoreTests : EngineTest
{
    [Fact]
    public void DelayActivate_switches_its_object_on_after_the_player_touches_it()
    {
        var target = new GameObject("Door");
        target.SetActive(false);
        var trigger = Make<DelayActivate>("Trigger")
            .Set("delayDuration", 0.5f).Set("activateGameObject", true).Set("delayedGameObject", target);
        Box(trigger.gameObject, new Vector2(2, 2), trigger: true);
        var player = new GameObject("Player") { tag = "Player" };
        Box(player, Vector2.one);

        // Ten frames of 0.02 s make 0.2 s, short of the 0.5 s delay; thirty more bring the total
        // to 0.8 s.
        EngineHost.RunFrames(10, 0.02f);
        Assert.False(target.activeSelf);
        EngineHost.RunFrames(30, 0.02f);
        Assert.True(target.activeSelf);
    }
}
