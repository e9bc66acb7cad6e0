/*
 * Gives every test a reset engine and a fresh persistent data folder, and adds helpers that make a
 * named object carrying one component, or give an object a sized box collider on a named layer.
 * Tests run one at a time because they share EngineHost's static state.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Each test starts from an empty engine with its own persistent data folder.
public abstract class EngineTest : IDisposable
{
    /// <summary>
    /// The "N" format yields 32 hex digits without dashes, so each test instance gets its own
    /// folder.
    /// </summary>
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        EngineHost.Reset();
        Debug.echo = false;
        Debug.Lines.Clear();
        Application.persistentDataPath = dataPath;
    }

    public void Dispose()
    {
        EngineHost.Reset();
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }

    protected static T Make<T>(string name, Vector2 position = default, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        // The parent is set before the position, so the position assigned afterwards is in world
        // coordinates either way.
        go.transform.SetParent(parent, false);
        go.transform.position = position;
        return go.AddComponent<T>();
    }

    protected static BoxCollider2D Box(GameObject go, Vector2 size, bool trigger = false, string layer = "Default")
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.size = size;
        box.isTrigger = trigger;
        go.layer = LayerMask.NameToLayer(layer);
        return box;
    }
}
