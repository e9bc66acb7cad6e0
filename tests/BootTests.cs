using UnityEngine;
using Xunit;

public class BootTests : EngineTest
{
    [Fact]
    public void The_level_loads_through_GameManager_and_the_player_runs_and_jumps_without_exceptions()
    {
        GameManager gameManager = Boot.Start();
        EngineHost.RunFrames(10);
        gameManager.LoadScene(1);
        EngineHost.RunFrames(60);
        Player player = gameManager.player;
        Assert.True(player.onGround);

        var input = Rewired.ReInput.players.GetPlayer(0);
        input.SetAxis("Horizontal", 1);
        EngineHost.RunFrames(30);
        input.SetAxis("Horizontal", 0);
        input.Press("Jump");
        EngineHost.RunFrames(10);

        Assert.True(player.transform.position.x > 20);
        Assert.True(player.transform.position.y > 8);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        Assert.Empty(EngineHost.Exceptions);
    }
}
