/*
 * Tests the overworld level-select screen. The first test checks markers and toggle locks derived
 * from saved progress, and the selector's wrapping moves that refuse locked levels. The second
 * checks the stick-driven map cursor that selects the level under it, and the game cursor that
 * follows the mouse inside a level. Each test builds its UI under the game manager's overworld
 * canvas, drives input through Rewired and the event system, advances engine frames, and ends by
 * checking that no exceptions were logged.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class OverworldTests : EngineTest
{
    /// <summary>
    /// Names the single one of the three states the marker's base layer is in; Single throws on no
    /// match or several, so an unexpected state fails the test.
    /// </summary>
    static string State(Animator marker) => new[] { "Completed", "Unlocked", "Locked" }.Single(s => marker.GetCurrentAnimatorStateInfo(0).IsName(s));

    /// The event system's move, sent to the selected object.
    static void Move(MoveDirection direction)
    {
        // Calls every move handler on the selected object, as the event system would, so the
        // selector component reacts as well as the toggle.
        foreach (IMoveHandler h in EventSystem.current.currentSelectedGameObject.GetComponents<IMoveHandler>())
            h.OnMove(new AxisEventData(EventSystem.current) { moveDir = direction });
    }

    [Fact]
    public void Overworld_marks_levels_from_saved_progress_and_the_selection_moves_over_unlocked_levels_and_wraps()
    {
        GameManager gameManager = Boot.Start();
        // The overworld canvas: four level toggles with their markers, the selector on the first
        // one, and a button panel.
        GameObject canvas = gameManager.overworldCanvas;
        // Four levels in order; the saved progress level names the first one not yet completed.
        canvas.GetComponent<OverworldLevelSelectScript>().levelNameListSO.levelNames = new List<string> { Boot.Level, "Pandora 2", "Remnant 1", "Remnant 2" };
        var levels = new GameObject("Levels");
        levels.transform.SetParent(canvas.transform);
        var toggles = new Toggle[4];
        var markers = new Animator[4];
        for (int i = 0; i < 4; i++)
        {
            toggles[i] = Make<Toggle>("Level " + i, default, levels.transform);
            markers[i] = Make<Animator>("Marker " + i, default, canvas.transform);
        }
        var select = toggles[0].gameObject.AddComponent<OverworldSelectComponent>();
        var markerHandler = canvas.AddComponent<OverworldMarkerHandler>().Set("markerAnimators", markers);
        markerHandler.levelToggles = toggles;
        var buttons = Make<OverworldButtonHandler>("Buttons", default, canvas.transform);
        GameObject back = Make<Button>("Back", default, buttons.transform).gameObject;

        // Progress at Remnant 1, index 2, gives levels 0 and 1 Completed, 2 Unlocked and selected,
        // and 3 Locked and not interactable.
        gameManager.progressDataSystem.LoadDataSlot(0, new SaveData { progressLevel = "Remnant 1" });
        // The marker handler reads progress when the canvas is activated, so the slot is loaded
        // first; the same happens each time the canvas is reactivated below.
        canvas.SetActive(true);
        EngineHost.RunFrames(1);
        Assert.Equal(new[] { "Completed", "Completed", "Unlocked", "Locked" }, markers.Select(State));
        Assert.Same(toggles[2].gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.False(toggles[3].interactable);

        // The selector: its list comes from the level root (a scene event hands it on).
        select.InitToggles(levels);
        EventSystem.current.SetSelectedGameObject(toggles[0].gameObject);
        // From index 0, Up wraps to index 3.
        Move(MoveDirection.Up);      // wraps to the locked level 3: stays
        Assert.Equal(0, select.Get("current"));
        // Down twice reaches index 2, and each accepted move turns the new toggle on, as the isOn
        // check shows.
        Move(MoveDirection.Down);
        Move(MoveDirection.Down);
        Move(MoveDirection.Down);    // level 3 is locked: stays at 2
        Assert.Equal(2, select.Get("current"));
        Assert.True(toggles[2].isOn);

        // Level 3 reached: the overworld opens again with every level open; the hidden button is back.
        back.SetActive(false);
        // Deactivating and reactivating the canvas makes the handler read the changed progress.
        canvas.SetActive(false);
        // Remnant 2 is the last name, so levels 0 to 2 become Completed and level 3 Unlocked.
        gameManager.progressDataSystem.saveData.progressLevel = "Remnant 2";
        canvas.SetActive(true);
        Assert.Equal(new[] { "Completed", "Completed", "Completed", "Unlocked" }, markers.Select(State));
        Assert.True(back.activeSelf);
        EventSystem.current.SetSelectedGameObject(toggles[0].gameObject);
        // With nothing locked, Up from 0 now wraps to 3 and Down from 3 wraps back to 0.
        Move(MoveDirection.Up);
        Assert.Equal(3, select.Get("current"));
        Move(MoveDirection.Down);
        Assert.Equal(0, select.Get("current"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void The_stick_moves_the_map_cursor_onto_a_level_which_selects_it_and_the_game_cursor_follows_the_mouse_and_clicks_in_a_level()
    {
        GameManager gameManager = Boot.Start();
        GameObject canvas = gameManager.overworldCanvas;
        // Three 50 by 50 levels, 100 units apart along x at y 0, each with an overlap checker the
        // map cursor is tested against.
        for (int i = 0; i < 3; i++)
        {
            var level = Make<Toggle>("Level " + i, new Vector2(i * 100, 0), canvas.transform).gameObject;
            level.AddComponent<RectTransform>().sizeDelta = new Vector2(50, 50);
            level.AddComponent<CursorOverlapChecker>();
        }
        // The cursor starts at (0, 100), above the row of levels.
        var mapCursor = Make<CursorControllerStickHandler>("Map Cursor", new Vector2(0, 100), canvas.transform).Set("cursorSpeed", 600f);
        mapCursor.gameObject.AddComponent<MapCursorHandler>().Set("regularCursor", gameManager.gameCursor);
        gameManager.overworldCursor = mapCursor.gameObject.AddComponent<RectTransform>();
        gameManager.overworldCursorSize = new Vector2(10, 10);
        canvas.SetActive(true);
        var input = Rewired.ReInput.players.GetPlayer(0);

        // A gamepad: the stick moves the map cursor down onto level 2 and right along it.
        Rewired.ReInput.controllers.lastActiveControllerType = Rewired.ControllerType.Joystick;
        // Right first and then down, so the cursor reaches level 2 from above; at speed 600 the
        // frame counts carry it over level 2's box.
        input.SetAxis("Horizontal", 1);
        EngineHost.RunFrames(21);
        input.SetAxis("Horizontal", 0);
        input.SetAxis("Vertical", -1);
        EngineHost.RunFrames(10);
        Assert.Equal("Level 2", EventSystem.current.currentSelectedGameObject.name);
        Image cursorImage = gameManager.gameCursor.GetComponent<Image>();
        // While a gamepad is the last active controller, the game cursor's image stays hidden.
        Assert.False(cursorImage.enabled);

        // In a level with the mouse: the game cursor shows at the mouse and plays its click.
        input.SetAxis("Vertical", 0);
        // Making the mouse the last active controller is what lets the game cursor show once the
        // level loads.
        Rewired.ReInput.controllers.lastActiveControllerType = Rewired.ControllerType.Mouse;
        gameManager.LoadScene(1);
        EngineHost.RunFrames(70);
        Rewired.ReInput.controllers.Mouse.screenPosition = new Vector2(300, 200);
        input.Press("Age");
        EngineHost.RunFrames(1);
        Assert.True(cursorImage.enabled);
        // The game cursor sits exactly at the mouse's screen position after a single frame.
        Assert.Equal(new Vector3(300, 200), gameManager.gameCursor.transform.position);
        Animator animator = gameManager.gameCursor.GetComponent<Animator>();
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Clicked"));
        input.Release("Age");
        EngineHost.RunFrames(1);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));

        // Pausing hides the game cursor again, even with the mouse still active.
        gameManager.pauseMenuSystem.PauseGame();
        EngineHost.RunFrames(1);
        Assert.False(cursorImage.enabled);
        Assert.Empty(EngineHost.Exceptions);
    }
}
