// The idle game's scene, as a Unity scene would hold it: every object, component, serialized value
// and prefab that the scripts read, made in Unity's script order. Missing art is a blank sprite.
using System.Linq;
using System.Reflection;
using idleemoji;
using UnityEngine;
using UnityEngine.UI;

public static class IdleScene
{
    /// <summary>
    /// The scene is not built here: Build is handed to the player, which builds it when it loads
    /// the scene.
    /// </summary>
    public static void Load() => Player.LoadScene(Build);

    private static void Build()
    {
        // The "Circle" tag is what the ball and tap code test for with CompareTag before they hit
        // an object.
        var circle = Prefab("Circle");
        circle.tag = "Circle";
        // The 0.4 radius is the reach within which Physics2D overlap checks find this circle.
        Add<CircleCollider2D>(circle, ("radius", 0.4f));
        // The health text sits on the circle object itself, so each copy of the prefab gets its
        // own label.
        Add<Circle>(circle, ("_textHealth", circle.AddComponent<Text>()));
        var ballView = Prefab("BallView");
        Add<BallView>(ballView, ("_sprite", Art("ball")));
        Resources.RegisterPrefab(ballView);

        // Camera.main looks up the camera tagged "MainCamera", so taps need this tag to become
        // world points.
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var managers = new GameObject("Managers");
        managers.AddComponent<DataManager>();
        managers.AddComponent<CurrencyController>();
        managers.AddComponent<ResourcesLoader>();
        managers.AddComponent<PoolManager>();
        managers.AddComponent<Coroutines>();
        managers.AddComponent<IAPController>();
        // The one clip sits at index 0, which is where PlaySound looks for SoundType.CLICK.
        Add<SoundController>(managers, ("_source", managers.AddComponent<AudioSource>()), ("_clips", new[] { new AudioClip { name = "click" } }));
        var walls = new GameObject("Walls").AddComponent<WallGenerator>();
        new GameObject("Balls").AddComponent<BallsController>();

        var field = new GameObject("GameField");
        var hand = Child("HandPoint", field).transform;
        hand.position = new Vector3(0, -3.5f, 0);
        // The one grow rule leaves isAdd false, so from level 0 on each level grows by the value
        // times 0.2.
        Add<GameFieldController>(field, ("_prefabCircle", circle), ("_wallGen", walls), ("_handPoint", hand),
            ("_circleGrowRules", new[] { new GrowRule { afterLevel = 0, growFactor = 0.2f } }), ("_circleHealthBase", 10), ("_circleOffset", 0.2f),
            ("_particleTap", Particles("ParticleTap")), ("_particleDestroy", Particles("ParticleDestroy")),
            ("_resetRotator", Child("ResetRotator", field).transform), ("_particlesReset", Add<ParticleSystem>(Child("ResetParticles", field), ("playOnAwake", false))));

        var ui = Ui("UI");
        var helperHand = Ui("HelperHand", ui, "☝");
        // The helper hand and the return panel start hidden.
        helperHand.SetActive(false);
        var panelReturn = Ui("ReturnPanel", ui, "Earned while away:");
        panelReturn.SetActive(false);
        Add<UIController>(ui, ("_ballPanelPrefab", BallPanel()), ("_ballPanelsParent", Ui("BallPanels", ui).transform),
            ("_helperHand", helperHand.transform), ("_tutorialPanel", Ui("Tutorial", ui, "Tap the circle, collect, then buy the first ball")),
            ("_panelReturn", panelReturn), ("_textReturnCoins", Text("ReturnCoins", panelReturn)), ("_btnReturnCollect", Btn("ReturnCollect", panelReturn)),
            ("_btnCollect", Btn("Collect", ui)), ("_textLevel", Text("Level", ui)), ("_textProgress", Text("Progress", ui)),
            ("_textCredits", Text("Credits", ui)), ("_textIncome", Text("Income", ui)), ("_textGems", Text("Gems", ui)));
        new GameObject("Input").AddComponent<InputController>();

        var slots = new GameObject("Slots");
        var slotsPanel = Ui("SlotsPanel", slots);
        // The slots panel starts hidden, and OpenSlots is what shows it.
        slotsPanel.SetActive(false);
        Add<SlotsController>(slots, ("_panel", slotsPanel), ("_textPrice", Text("SlotPrice", slotsPanel)),
            ("_reels", new[] { Text("Reel1", slotsPanel), Text("Reel2", slotsPanel), Text("Reel3", slotsPanel) }),
            ("_btnSpin", Btn("Spin", slotsPanel)), ("_btnClose", Btn("Close", slotsPanel)));

        var touch = Ui("TouchPanel", ui, "Tap power");
        var touchUpgrade = Btn("TouchUpgrade", touch);
        Add<TouchPanel>(touch, ("_btnRect", Btn(touch)), ("_btnUpgrade", touchUpgrade), ("_textPrice", Text("TouchPrice", touchUpgrade.gameObject)),
            ("_textLevel", Text("TouchLevel", touch)), ("_textDamage", Text("TouchDamage", touch)),
            ("_imgSpeed", Ui("TouchSpeedIcon", touch)), ("_imgSize", Ui("TouchSizeIcon", touch)), ("_imgPower", Ui("TouchPowerIcon", touch)),
            ("_textSpeed", Text("TouchBooster", touch)), ("_textSize", Text("TouchSize", touch)), ("_textPower", Text("TouchPower", touch)));

        // Buttons of the scene that call public methods.
        var game = GameFieldController.instance;
        // GameFieldController.instance finds the component added above, so these lines must come
        // after it or the singleton would make a new, empty object.
        Btn("TimeWarp", ui).onClick.AddListener(() => game.TimeWarp(1));
        Btn("AddLevel", ui).onClick.AddListener(() => game.AddLevel(1));
    }

    private static BallPanel BallPanel()
    {
        // Panels are UI, so the prefab gets a RectTransform.
        var panel = Prefab("BallPanel", true);
        var name = Text("Ball", panel);
        var upgrade = Btn("Upgrade", panel);
        var bonuses = Ui("Bonuses", panel);
        GameObject speed = Ui("SpeedIcon", bonuses), size = Ui("SizeIcon", bonuses), power = Ui("PowerIcon", bonuses);
        var fields = new (string, object)[]
        {
            ("_btnRect", Btn(panel)), ("_btnUpgrade", upgrade), ("_textPrice", Text("Price", upgrade.gameObject)),
            ("_textName", name), ("_textLevel", Text("Level", panel)), ("_textDamage", Text("Damage", panel)),
            ("_imageIcon", Ui("Icon", panel).AddComponent<Image>()), ("_bonusesPanel", bonuses),
            ("_imgSpeed", speed), ("_imgSize", size), ("_imgPower", power),
            ("_textSpeed", Text("SpeedTime", speed)), ("_textSize", Text("SizeTime", size)), ("_textPower", Text("PowerTime", power)),
            ("_helperHandPosition", Ui("HandPosition", panel).transform), ("_rect", panel.transform), ("_colorDamageDefault", Color.white),
        };
        // Substring(7) drops the "_sprite" prefix, so for example "_spriteUnlock" gets a sprite
        // named "Unlock".
        var sprites = new[] { "_spriteUnlock", "_spriteUnlockOff", "_spriteUnlockPressed", "_spriteUpgrade", "_spriteUpgradeOff",
            "_spriteUpgradePressed", "_spriteTapHere", "_spriteTapHerePressed" }.Select(f => (f, (object)Art(f.Substring(7))));
        // Plain fields and sprite fields go into the component in a single Add call.
        return Add<BallPanel>(panel, fields.Concat(sprites).ToArray());
    }

    // A prefab is an inactive object outside the scene's play: only its copies take part.
    private static GameObject Prefab(string name, bool rect = false)
    {
        var prefab = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // Turning the prefab off keeps it out of play; PoolManager copies it and the copies stay
        // inactive until they are used.
        prefab.SetActive(false);
        return prefab;
    }

    private static GameObject Particles(string name)
    {
        var prefab = Prefab(name);
        // Each burst lasts half a second, and disableOnStop turns the copy off after it stops,
        // which hands it back to its pool.
        Add<ParticleSystem>(prefab, ("duration", 0.5f), ("disableOnStop", true));
        return prefab;
    }

    private static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    private static GameObject Ui(string name, GameObject parent = null, string text = null)
    {
        var g = new GameObject(name, typeof(RectTransform));
        // A null parent leaves the object at the scene's root.
        g.transform.SetParent(parent?.transform);
        if (text != null) g.AddComponent<Text>().text = text;
        return g;
    }

    private static Text Text(string name, GameObject parent) => Ui(name, parent).AddComponent<Text>();

    // A button shows its own name, which is how a player clicks it here.
    private static Button Btn(string name, GameObject parent) => Btn(Ui(name, parent, "[" + name + "]"));
    private static Button Btn(GameObject g)
    {
        // The Image goes in before the Button, so the button has a graphic for its clicks.
        g.AddComponent<Image>();
        return g.AddComponent<Button>();
    }

    /// <summary>
    /// Each sprite is blank and carries only a name.
    /// </summary>
    private static Sprite Art(string name) => new Sprite { name = name };

    // Sets serialized fields, as loading a scene does.
    private static T Add<T>(GameObject g, params (string field, object value)[] fields) where T : Component
    {
        var component = g.AddComponent<T>();
        foreach (var (field, value) in fields)
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
        return component;
    }
}
