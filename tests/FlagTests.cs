/*
 * Checks that a FlagAltering trigger writes its flags, the saved spawn x and the scene number to
 * save slot 1 when the player enters it. It also checks that FlagChecking objects enable and
 * disable their targets from those saved flags. The game boots, loads slot 1 with blank save data
 * and scene 1, and gets 70 frames to settle before anything is placed. Each check object is built
 * inactive with its lists filled, then activated, so its check runs with everything set.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class FlagTests : EngineTest
{
    [Fact]
    public void The_player_entering_a_FlagAltering_saves_its_flags_and_FlagChecking_toggles_objects_from_them()
    {
        GameManager gameManager = Boot.Start();
        gameManager.progressDataSystem.LoadDataSlot(1, new SaveData());
        gameManager.LoadScene(1);
        EngineHost.RunFrames(70);

        var altering = new GameObject("Met Vi");
        altering.SetActive(false);
        Box(altering, new Vector2(4, 4), true);
        var savedPos = new GameObject("Saved Pos");
        savedPos.transform.position = new Vector2(30, 8);
        altering.AddComponent<FlagAltering>().Set("flags", new List<Flag> { new Flag { name = "MetVi", value = true } })
            .Set("onTriggerEntered", true).Set("playerSavedPos", savedPos.transform);
        // Placed on the player before activation, so the player is already inside the trigger when
        // it comes on.
        altering.transform.position = gameManager.player.transform.position;
        altering.SetActive(true);
        EngineHost.RunFrames(2);

        // Reading slot 1 back shows what was written: the flag, the saved position's x of 30 and
        // scene 1.
        SaveData saved = gameManager.progressDataSystem.LoadData(1);
        Assert.True(saved.flags.Find(f => f.name == "MetVi").value);
        Assert.Equal(30f, saved.spawnLocationX);
        Assert.Equal(1, saved.sceneNumber);

        // Door and other start inactive and wall active; both checks list the wall to disable.
        GameObject door = new GameObject("Door"), wall = new GameObject("Wall"), other = new GameObject("Other");
        door.SetActive(false);
        FlagChecking Checking(string flag, GameObject toEnable)
        {
            var go = new GameObject("Check " + flag);
            go.SetActive(false);
            var checking = go.AddComponent<FlagChecking>().Set("flags", new List<Flag> { new Flag { name = flag, value = true } })
                .Set("onGameObjectEnable", true).Set("gameObjectsToEnable", new[] { toEnable }).Set("gameObjectsToDisable", new[] { wall })
                .Set("scriptsToEnable", new MonoBehaviour[0]).Set("scriptsToDisable", new MonoBehaviour[0]);
            go.SetActive(true);
            return checking;
        }
        other.SetActive(false);
        // MetAntibody was never set, so this check leaves other off and ends disabled itself.
        FlagChecking unmet = Checking("MetAntibody", other);
        Checking("MetVi", door);
        EngineHost.RunFrames(2);

        Assert.True(door.activeSelf);
        Assert.False(wall.activeSelf);
        Assert.False(other.activeSelf);
        Assert.False(unmet.enabled);

        // A check on stay is used up by the player, not by a crate that stood in it first.
        var gate = new GameObject("Gate");
        gate.SetActive(false);
        var onStay = new GameObject("Check On Stay");
        onStay.SetActive(false);
        onStay.transform.position = new Vector2(60, 8);
        Box(onStay, new Vector2(8, 8), true);
        onStay.AddComponent<FlagChecking>().Set("flags", new List<Flag> { new Flag { name = "MetVi", value = true } })
            .Set("onTriggerStay", true).Set("gameObjectsToEnable", new[] { gate }).Set("gameObjectsToDisable", new GameObject[0])
            .Set("scriptsToEnable", new MonoBehaviour[0]).Set("scriptsToDisable", new MonoBehaviour[0]);
        // A solid 4 by 4 crate stands in the trigger before it activates, so it is inside from the
        // first frame.
        var crate = new GameObject("Crate");
        crate.transform.position = onStay.transform.position;
        Box(crate, new Vector2(4, 4), false);
        onStay.SetActive(true);
        EngineHost.RunFrames(2);
        Assert.False(gate.activeSelf);
        // Only once the player stands in the trigger does the gate come on.
        gameManager.player.transform.position = onStay.transform.position;
        EngineHost.RunFrames(3);
        Assert.True(gate.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }
}
