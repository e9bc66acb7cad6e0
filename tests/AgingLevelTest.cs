using UnityEngine;
using UnityEngine.UI;

/// The start's level with agers and enemies built into it as their prefabs hold them, and the
/// player's aim and shot.
public abstract class AgingLevelTest : LevelTest
{
    /// The level; enemies take up their stage a frame after they wake.
    protected static new Player Level(System.Action scene)
    {
        Player player = LevelTest.Level(scene);
        EngineHost.RunFrames(2);
        return player;
    }

    /// Aims the mouse at a world point, with the camera on the player as it follows them.
    protected static void AimAt(Player player, Vector2 point)
    {
        Camera camera = Camera.main;
        camera.transform.position = new Vector3(player.transform.position.x, player.transform.position.y, -10);
        Rewired.ReInput.controllers.Mouse.screenPosition = camera.WorldToScreenPoint(point);
    }

    /// Draws the bow with the action held for a few frames and lets go.
    protected static void Shoot(string action)
    {
        Input.Press(action);
        EngineHost.RunFrames(5);
        Input.Release(action);
    }

    /// A prefab: an active object kept out of play, as an asset is, until it is instantiated.
    protected static GameObject Prefab(string name)
    {
        var assets = new GameObject(name + " Asset");
        assets.SetActive(false);
        return Child(name, assets.transform, Vector2.zero);
    }

    /// A particle prefab: a sprite that fades out and switches itself off.
    protected static GameObject ParticlePrefab(string name)
    {
        var go = Prefab(name);
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Particle>();
        return go;
    }

    /// An antibody as its prefab holds it, facing left: body, sprite and animator, shift
    /// properties and five-stage ager, prime shield with its bash range, young shield with its
    /// range, target box, and the throw origin and shield it throws when old.
    protected static Antibody Antibody(Vector2 position, FiveStageAger.AgeStage stage)
    {
        var go = new GameObject("Antibody") { tag = "Enemy" };
        go.transform.position = position;
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        Box(go, new Vector2(16, 16));
        var antibody = go.AddComponent<Antibody>();
        var sprite = Child("Sprite", go.transform, Vector2.zero);
        sprite.AddComponent<SpriteRenderer>();
        antibody.animator = sprite.AddComponent<Animator>();
        antibody.SpriteHolder = sprite.transform;
        antibody.Facing = Facings.Left;
        antibody.fiveStageAger = StageAger(go, sprite, stage);
        var properties = go.AddComponent<ShiftProperties>();
        properties.fiveStageAger = antibody.fiveStageAger;
        properties.mainBody = go;

        var shield = Child("Prime Shield", go.transform, new Vector2(-10, 0)).AddComponent<EnemyMovingPlatform>();
        Box(shield.gameObject, new Vector2(4, 16)).gameObject.AddComponent<AntibodyShieldHitbox>();
        shield.stage5Enemy = antibody;
        shield.gameObject.AddComponent<Reflector>().Set("antibody", antibody);
        var range = Child("Prime Shield Range", go.transform, new Vector2(-14, 0), false);
        Box(range, new Vector2(8, 16), true, "Interactable");
        range.AddComponent<AntibodyShieldRange>().antibody = antibody;
        var youngShield = Child("Young Shield", go.transform, new Vector2(0, 10), false);
        var youngRange = Child("Young Shield Range", go.transform, new Vector2(0, 12), false);
        Box(youngRange, new Vector2(16, 4), true, "Interactable");
        youngRange.AddComponent<AntibodyYoungShieldRange>().antibody = antibody;

        var thrown = Prefab("Thrown Shield");
        var thrownBox = Box(thrown, new Vector2(16, 4), false, "OneWay");
        var throw_ = thrown.AddComponent<AntibodyShieldThrow>();
        throw_.Set("ignoredColliders", new Collider2D[] { thrownBox });
        throw_.sprite = Child("Sprite", thrown.transform, Vector2.zero).AddComponent<SpriteRenderer>();
        throw_.solid_layer = LayerMask.GetMask("Ground", "Solid");
        throw_.entities_layer = LayerMask.GetMask("Player");
        throw_.Set("disableParticle", ParticlePrefab("Shield Break"));

        antibody.Set("primeShieldCol2D", shield).Set("primeShieldRange", range)
            .Set("youngShieldCol2D", Box(youngShield, new Vector2(16, 2))).Set("youngShieldRange", youngRange)
            .Set("targetBox", Box(Child("Target Box", go.transform, Vector2.zero, false), new Vector2(16, 16), true))
            .Set("throwShieldPrefab", thrown).Set("throwOrigin", Child("Throw Origin", go.transform, new Vector2(-20, 6)).transform)
            .Set("throwDelay", 0.5f).Set("throwCD", 1f).Set("throwDuration", 3f).Set("throwSpeed", 120f)
            .Set("playerLayer", (LayerMask)LayerMask.GetMask("Player")).Set("oldAttackRange", new Vector2(80, 32)).Set("colliderOffset", new Vector2(-40, 0));
        antibody.solid_layer = LayerMask.GetMask("Ground", "Solid");
        antibody.ground_layer = LayerMask.GetMask("Ground");
        antibody.oneway_layer = LayerMask.GetMask("OneWay");
        antibody.entities_layer = LayerMask.GetMask("Player");
        antibody.ageSpeed = new[] { Vector2.zero, new Vector2(20, 0), new Vector2(20, 0), Vector2.zero };
        return antibody;
    }

    /// A rhino as its prefab holds it, facing left: body, sprite and animator, shift properties and
    /// five-stage ager, top platform, target box, kill box and the targeting range ahead of it.
    protected static RhinoEnemy Rhino(Vector2 position, FiveStageAger.AgeStage stage)
    {
        var go = new GameObject("Rhino") { tag = "Enemy" };
        go.transform.position = position;
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        var body = Box(go, new Vector2(24, 16));
        var rhino = go.AddComponent<RhinoEnemy>();
        var sprite = Child("Sprite", go.transform, Vector2.zero);
        sprite.AddComponent<SpriteRenderer>();
        rhino.animator = sprite.AddComponent<Animator>();
        rhino.animator.layerNames.AddRange(new[] { "Infant", "Young", "Prime", "Old" });   // a layer a stage
        rhino.SpriteHolder = sprite.transform;
        rhino.Facing = Facings.Left;
        rhino.fiveStageAger = StageAger(go, sprite, stage);
        var properties = go.AddComponent<ShiftProperties>();
        properties.fiveStageAger = rhino.fiveStageAger;
        properties.mainBody = go;
        rhino.topCollider = Child("Top", go.transform, new Vector2(0, 7)).AddComponent<EnemyMovingPlatform>();
        rhino.topCollider.rhinoEnemy = rhino;
        var top = Box(rhino.topCollider.gameObject, new Vector2(24, 2));
        var kill = Child("Kill Box", go.transform, new Vector2(-4, 0), false);
        kill.AddComponent<KillBox>();
        var targeting = Child("Targeting", go.transform, new Vector2(-60, 0));
        Box(targeting, new Vector2(96, 16), true);
        targeting.AddComponent<RhinoTargeting>();
        rhino.Set("ignoredColliders", new Collider2D[] { body, top }).Set("killBox", Box(kill, new Vector2(20, 12), true))
            .Set("targetBox", Box(Child("Target Box", go.transform, Vector2.zero, false), new Vector2(24, 16), true));
        rhino.primeSpeed = 20;
        rhino.ChargeSpeed = 150;
        rhino.ChargeStartupDuration = 0.5f;
        rhino.ChargeStopDuration = 0.5f;
        rhino.solid_layer = LayerMask.GetMask("Ground", "Solid");
        rhino.ground_layer = LayerMask.GetMask("Ground");
        rhino.oneway_layer = LayerMask.GetMask("OneWay");
        rhino.bumper_layer = LayerMask.GetMask("Ground", "Solid", "OneWay");
        rhino.entities_layer = LayerMask.GetMask("Player");
        return rhino;
    }

    static Slider Meter(string name, Transform parent) => Child(name, parent, Vector2.zero).AddComponent<Slider>();

    /// A five-stage ager beside the body it ages: the body's sprite animator, an age and a de-age
    /// meter, each filled by one full-power shot.
    protected static FiveStageAger StageAger(GameObject body, GameObject sprite, FiveStageAger.AgeStage stage)
    {
        var ager = Child("Ager", body.transform, Vector2.zero).AddComponent<FiveStageAger>();
        ager.ageMeterSlider = Meter("Age Meter", ager.transform);
        ager.deAgeMeterSlider = Meter("De-Age Meter", ager.transform);
        ager.Set("spriteHolder", sprite).Set("parentGameObject", body).Set("startStage", stage)
            .Set("ageMeterMaxValue", 1f).Set("deAgeMeterMaxValue", 1f).Set("decayValue", 0.1f);
        return ager;
    }
}
