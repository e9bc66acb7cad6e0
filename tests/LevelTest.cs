using UnityEngine;
using UnityEngine.UI;

/// The start's level loaded through GameManager, for jobs whose objects the test builds into it.
public abstract class LevelTest : EngineTest
{
    protected static Rewired.Player Input => Rewired.ReInput.players.GetPlayer(0);

    protected static Player Level(System.Action scene = null)
    {
        GameManager gameManager = Boot.Start();
        EngineHost.RunFrames(10);
        gameManager.LoadScene(1);
        EngineHost.RunFrames(70);
        if (scene != null) EngineHost.BuildScene(scene);
        return gameManager.player;
    }

    protected static void RunUntil(System.Func<bool> done, int maxFrames = 300)
    {
        for (int i = 0; i < maxFrames && !done(); i++) EngineHost.RunFrames(1);
    }

    protected static T Trigger<T>(string name, Vector2 position, Vector2 size) where T : Component
    {
        T component = Make<T>(name, position);
        Box(component.gameObject, size, true);
        return component;
    }

    protected static GameObject Child(string name, Transform parent, Vector2 localPosition, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        go.SetActive(active);
        return go;
    }

    /// A two-stage ager as a plant prefab holds it under its plant: the plant's animated sprite,
    /// the age meter with its slider and the fill it turns; one age shot fills the meter.
    protected static TwoStageAger Ager(GameObject plant, TwoStageAger.AgeStage startStage)
    {
        var go = Child("Ager", plant.transform, Vector2.zero, false);
        var ager = go.AddComponent<TwoStageAger>();
        ager.parentGameObject = plant;
        ager.ageSprite = Child("Sprite", plant.transform, Vector2.zero);
        ager.ageSprite.AddComponent<Animator>();
        ager.ageMeter = Child("Age Meter", go.transform, Vector2.zero);
        ager.ageMeter.AddComponent<Animator>();
        ager.ageMeter_slider = ager.ageMeter.AddComponent<Slider>();
        ager.Set("ageMeterFill", Child("Fill", Child("Fill Area", ager.ageMeter.transform, Vector2.zero).transform, Vector2.zero).AddComponent<Image>())
            .Set("startStage", startStage).Set("ageMeter_max_value", 1f);
        go.SetActive(true);
        return ager;
    }
}
