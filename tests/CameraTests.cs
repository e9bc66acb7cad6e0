/*
 * Tests the camera components against zones, the camera's settling and respawns. LoadRoom, Zone,
 * Walk and WalkUntil are shared helpers that AudioTests also uses to build rooms and move the
 * player. Tests step frames with EngineHost and read the ProCamera2D components directly.
 */
using System;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using Xunit;

public class CameraTests : EngineTest
{
    /// Loads a level built with build(player) through GameManager, as a level would load.
    internal static Player LoadRoom(Action<Player> build)
    {
        GameManager gameManager = Boot.Start();
        // The room is registered under a fixed name and loaded like any scene. After 70 frames,
        // gameManager.player is the player the build received.
        EngineHost.RegisterScene("Test Room", () => build(Boot.BuildLevel()));
        gameManager.LoadScene("Test Room");
        EngineHost.RunFrames(70);
        return gameManager.player;
    }

    /// A trigger zone holding T, its fields set before it wakes, as a scene sets them.
    internal static T Zone<T>(Vector2 position, Vector2 size, params (string field, object value)[] fields) where T : MonoBehaviour
    {
        var zone = new GameObject(typeof(T).Name);
        // The object is inactive while the component is added and its fields are set. It is
        // activated only once everything is filled in.
        zone.SetActive(false);
        zone.transform.position = position;
        Box(zone, size, true);
        T t = zone.AddComponent<T>();
        foreach (var (field, value) in fields) t.Set(field, value);
        zone.SetActive(true);
        return t;
    }

    internal static void Walk(float axis, int frames)
    {
        Rewired.ReInput.players.GetPlayer(0).SetAxis("Horizontal", axis);
        EngineHost.RunFrames(frames);
        Rewired.ReInput.players.GetPlayer(0).SetAxis("Horizontal", 0);
    }

    internal static void WalkUntil(Func<bool> done)
    {
        Rewired.ReInput.players.GetPlayer(0).SetAxis("Horizontal", 1);
        // The loop stops after 300 frames even if the condition never holds, and the assert then
        // fails the test.
        for (int i = 0; i < 300 && !done(); i++) EngineHost.RunFrames(1);
        Rewired.ReInput.players.GetPlayer(0).SetAxis("Horizontal", 0);
        Assert.True(done());
    }

    [Fact]
    public void Walking_into_camera_zones_zooms_the_fitter_moves_the_parallax_root_plays_the_cinematic_and_ignores_time_scale_until_respawn()
    {
        ProCamera2DCinematics cinematics = null;
        LoadRoom(p =>
        {
            // Zones from x 10 to 70, above the floor so only the player overlaps them; the cinematic's
            // zone holds the player's start.
            var (at, size) = (new Vector2(40, 12), new Vector2(60, 20));
            Zone<ContentFitterZoom>(at, size, ("newWidth", 24f), ("secondsUntilStartTransition", 0.1f), ("transitionDuration", 0.5f));
            Zone<CameraRootTransition>(at, size, ("transitionDuration", 0.5f));
            Zone<CameraIgnoreTimeScaleEvent>(at, size);
            cinematics = new GameObject("Cinematics").AddComponent<ProCamera2DCinematics>();
            Zone<CinematicsEvent>(new Vector2(0, 12), new Vector2(8, 20), ("cinematics", cinematics));
        });
        Camera camera = Camera.main;
        // The camera is placed away from the origin so that a root position equal to the camera's
        // position can be told apart from the zero position.
        camera.transform.position = new Vector3(30, 5, -10);
        var proCamera = camera.GetComponent<ProCamera2D>();
        // IsMoving is forced on so that the zoom and root transitions are held back until it is
        // set to false.
        proCamera.IsMoving = true;
        Assert.True(cinematics.IsPlaying);

        Walk(1, 20);
        cinematics.Stop();
        EngineHost.RunFrames(60);
        // Both transitions wait for the camera to settle.
        Assert.Equal(16f, camera.GetComponent<ProCamera2DContentFitter>().TargetWidth);
        Assert.Equal(Vector3.zero, camera.GetComponent<ProCamera2DParallax>().RootPosition);
        Assert.True(proCamera.IgnoreTimeScale);
        Assert.False(cinematics.IsPlaying);

        proCamera.IsMoving = false;
        EngineHost.RunFrames(60);
        Assert.Equal(24f, camera.GetComponent<ProCamera2DContentFitter>().TargetWidth);
        Assert.Equal(camera.transform.position, camera.GetComponent<ProCamera2DParallax>().RootPosition);

        // The ignore flag is applied once while the player stays, and again after a respawn.
        proCamera.IgnoreTimeScale = false;
        EngineHost.RunFrames(5);
        Assert.False(proCamera.IgnoreTimeScale);
        // A respawn is expected to apply the ignore flag again within one frame, even though the
        // player never left the zone.
        GameManager.instance.PlayerRespawn();
        EngineHost.RunFrames(1);
        Assert.True(proCamera.IgnoreTimeScale);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Screen_shake_plays_its_preset_on_enable_stops_constant_shaking_on_disable_and_plays_timeline_shakes()
    {
        var shake = Boot.Camera().AddComponent<ProCamera2DShake>();
        var quake = new GameObject("Quake");
        // The shake's fields are set while the object is inactive, so enabling it plays the Quake
        // constant shake at once.
        quake.SetActive(false);
        var screenShake = quake.AddComponent<ScreenShake>().Set("screenShakeName", "Quake").Set("isConstantShake", true).Set("isOnEnableTriggered", true);

        quake.SetActive(true);
        Assert.Equal("Quake", shake.ConstantShakePlaying);
        quake.SetActive(false);
        Assert.Null(shake.ConstantShakePlaying);

        screenShake.ScreenShakeAnim("Hit");
        screenShake.ScreenShakeConstantShakeAnim("Rumble");
        Assert.Equal(new[] { "Hit" }, shake.ShakesPlayed);
        Assert.Equal("Rumble", shake.ConstantShakePlaying);
    }

    [Fact]
    public void Backgrounds_scroll_and_wrap_the_parallax_camera_follows_the_zoom_and_clouds_burst_on_meteors_until_respawn()
    {
        GameManager gameManager = Boot.Start();
        var parallax = new GameObject("Parallax Camera");
        parallax.AddComponent<Camera>();
        parallax.AddComponent<ParallaxCameraSync>();

        var layers = new[] { Make<ScrollingBackground>("Layer A"), Make<ScrollingBackground>("Layer B", new Vector2(0, 5)) };
        var backgrounds = new GameObject("Backgrounds");
        backgrounds.SetActive(false);
        // Layers move down at 6 units a second between y 10 and y -10. After 60 frames, layer A
        // goes from 0 to -6 and layer B from 5 to -1.
        backgrounds.AddComponent<ScrollingBackgroundSystem>().Set("scrollingBackgrounds", layers).Set("scrollSpeed", 6f).Set("onEnable", true)
            .Set("topPosition", new Vector2(0, 10)).Set("botPosition", new Vector2(0, -10)).Set("direction", Vector2.down);
        backgrounds.SetActive(true);

        var sky = new GameObject("Sky");
        var skyRenderer = sky.AddComponent<SpriteRenderer>();
        sky.AddComponent<ScrollingSprites>();

        var cloud = Make<Animator>("Cloud", new Vector2(50, 50));
        Box(cloud.gameObject, new Vector2(4, 4), true);
        cloud.gameObject.AddComponent<CloudController>();
        var meteor = new GameObject("Meteor(Clone)");
        meteor.AddComponent<BoxCollider2D>();

        gameManager.mainCamera.orthographicSize = 8;
        EngineHost.RunFrames(60);
        Assert.Equal(8, parallax.GetComponent<Camera>().orthographicSize);
        Assert.Equal(-6, layers[0].transform.localPosition.y, 2);
        Assert.Equal(-1, layers[1].transform.localPosition.y, 2);
        Assert.Equal(10, skyRenderer.material.mainTextureOffset.x, 2);

        // Layer A passes the bottom and wraps to the top.
        EngineHost.RunFrames(50);
        Assert.InRange(layers[0].transform.localPosition.y, 8.8f, 9.1f);
        Assert.Equal(-6, layers[1].transform.localPosition.y, 2);
        backgrounds.SetActive(false);
        EngineHost.RunFrames(10);
        // With the system disabled, B stays at -6 through the 10 frames.
        Assert.Equal(-6, layers[1].transform.localPosition.y, 2);

        // The meteor object is named with Unity's clone suffix and moved onto the cloud at (50,
        // 50). The cloud is expected to burst, and a respawn returns it to Idle.
        meteor.transform.position = new Vector2(50, 50);
        EngineHost.RunFrames(1);
        Assert.True(cloud.GetCurrentAnimatorStateInfo(0).IsName("Burst"));
        gameManager.PlayerRespawn();
        Assert.True(cloud.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
        Assert.Empty(EngineHost.Exceptions);
    }
}
