// The host's part of the game, which Unity does from the scene file: builds the scene that the
// scripts expect (shared/engine.md) with blank placeholder art, turns aims and button words into the
// engine's input and prints the screen. The example and the tests use it alike.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class GameScene
{
    /// <summary>
    /// Order matters here. StaticScript is built and woken first. The Controller root stays
    /// inactive until every ControllerScript field is wired, because AddComponent only runs Awake
    /// and OnEnable on an object that is active in the hierarchy. root.SetActive(true) at the end
    /// then wakes ControllerScript with all its references in place.
    /// </summary>
    public static ControllerScript Build()
    {
        // Drops the objects and timers of any earlier Build, so each call starts from an empty
        // scene.
        Host.Reset();
        // The object is active, so StaticScript's Awake runs here, setting StaticScript.instance
        // and loading the saved counters from PlayerPrefs.
        var statics = Make("StaticScript").AddComponent<StaticScript>();
        // Each public field of type Transform gets a fresh active root object named after the
        // field; fields of other types are filled by the lines below.
        foreach (var field in typeof(StaticScript).GetFields().Where(f => f.FieldType == typeof(Transform)))
        {
            field.SetValue(statics, Make(field.Name).transform);
        }
        statics.sprBall = Sprites(4);
        statics.sprBlock = Sprites(7);
        statics.sprItem = Sprites(9);
        // Nine sounds, Sound0 to Sound8, sit inactive under the StaticScript object, so index i of
        // objSound is the id that StaticScript.AddSound takes.
        statics.objSound = Enumerable.Range(0, 9).Select(i => Sound("Sound" + i, statics.transform)).ToArray();
        statics.prefEffCollisionBlock = Effect<EndEffectBlockScript>("EffCollisionBlock");
        statics.prefParBlockDestroy = Effect<EndEffectBlockScript>("ParBlockDestroy");
        statics.prefEffLeftRight = Effect<EndAnimationScript>("EffLeftRight");
        statics.prefHorVer = Effect<EndAnimationScript>("EffHorVer");
        // Four solid boxes fence the board: side walls 1 wide and 12 tall at x = ±4.1, and top and
        // bottom walls 9 wide and 1 tall at y = 5.2 and -5.05. Having no Rigidbody2D, they are
        // what moving balls bounce off in the physics step.
        Wall("Left", -4.1f, 0, 1, 12);
        Wall("Right", 4.1f, 0, 1, 12);
        Wall("Top", 0, 5.2f, 9, 1).AddComponent<Animator>();
        Wall("Bot", 0, -5.05f, 9, 1);

        var root = Make("Controller", null, false);
        // Builds 56 empty cells, 8 rows i by 7 columns j, as the first children of the root in
        // row-major order, which Screen relies on. Cells are 1.03 apart, so cell (0,0) sits at
        // (-3.09, 3.6) and cell (7,6) at (3.09, -3.61).
        for (int i = 0; i < 8; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                Make("(" + i + "," + j + ")", root.transform).transform.localPosition = new Vector3((j - 3) * 1.03f, 3.6f - i * 1.03f);
            }
        }
        root.AddComponent<LineRenderer>();
        // Also stored on StaticScript, which is how Aim, Shoot, Press and Screen reach the
        // controller.
        var c = statics.controller = root.AddComponent<ControllerScript>();
        c.prefBall = Ball();
        c.prefBlockVuong = Block();
        c.prefItem = Item();
        c.prefSpin = Prefab("Tornado");
        // A 1 by 1 trigger box, so balls pass through the tornado and only OnTriggerEnter2D is
        // sent.
        Box(c.prefSpin, 1, 1).isTrigger = true;
        c.objTouch = Make("Touch", null, false);
        c.obj = Make("Arrow", null, false);
        c.txtSpeedUp = Make("SpeedUp", null, false);
        c.btnPause = Make("Pause").AddComponent<Button>();

        var canvas = Make("Canvas").transform;
        var bar = Make("Bar", canvas).transform;
        c.txtTurn = Label("turn", bar);
        c.txtBest = Label("best", bar);
        c.txtGem = Label("gems", bar);
        c.txtBall = Label("balls", bar);
        // Each popup starts inactive. Its Panel comes back through panel, so the labels and
        // buttons that follow land inside it; the same variable is reused for every popup.
        c.objContinue = Popup("continue", canvas, out var panel);
        c.txtContinueCheckpoint = Label("checkpoint", panel);
        var body = Make("Body", panel).transform;
        c.txtContinueGem = Label("price", body);
        var buttons = Make("Buttons", body).transform;
        c.btnContinue = ButtonFor("ButtonContinue", buttons);
        c.btnContinueCheckpoint = ButtonFor("Checkpoint", buttons);
        c.btnContinueReplay = ButtonFor("Replay", buttons);
        c.objGameOver = Popup("game over", canvas, out panel);
        c.txtOverScore = Label("score", panel);
        c.txtOverBest = Label("best", panel);
        // Not kept anywhere; only its name matters, to Press and to the printed screen.
        ButtonFor("Replay", panel);
        c.objRate = Popup("rate", canvas, out panel);
        ButtonFor("ButtonRate", panel);
        c.objAds = Popup("milestone", canvas, out panel);
        c.txtAds = Label("turn", panel);
        ButtonFor("ButtonPlay", panel);
        c.txtCheckpoint = Label("checkpoint", canvas);
        // Hidden at start, so Screen lists it only after something turns it on.
        c.txtCheckpoint.gameObject.SetActive(false);
        root.SetActive(true);
        return c;
    }

    /// <summary>
    /// The active state is set before the parent is, so the parent setter sees the final state. An
    /// object made inactive, or placed under an inactive parent, wakes none of the components added
    /// to it later until it becomes active in the hierarchy.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        go.transform.parent = parent;
        return go;
    }

    /// <summary>Prefabs are inactive objects kept out of the scene.</summary>
    static GameObject Prefab(string name) => Make(name, null, false);

    /// <summary>
    /// Blank placeholder sprites named sprite0 upward; for example, Sprites(4) gives sprite0 to
    /// sprite3.
    /// </summary>
    static Sprite[] Sprites(int count) => Enumerable.Range(0, count).Select(i => new Sprite { name = "sprite" + i }).ToArray();

    static BoxCollider2D Box(GameObject go, float width, float height)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        return box;
    }

    static GameObject Wall(string name, float x, float y, float width, float height)
    {
        var wall = Make(name);
        wall.transform.position = new Vector3(x, y);
        Box(wall, width, height);
        return wall;
    }

    static GameObject Sound(string name, Transform parent)
    {
        var sound = Make(name, parent, false);
        sound.AddComponent<AudioSource>().clip = new AudioClip { length = 0.2f };
        sound.AddComponent<EndSoundScript>();
        return sound;
    }

    /// <summary>
    /// Only the block effects, those with EndEffectBlockScript, get a ParticleSystem. Each effect
    /// gets an Animator before its script, and all stay inactive as prefabs, so the script wakes
    /// only in an instantiated copy.
    /// </summary>
    static GameObject Effect<T>(string name) where T : MonoBehaviour, new()
    {
        var effect = Prefab(name);
        if (typeof(T) == typeof(EndEffectBlockScript))
        {
            effect.AddComponent<ParticleSystem>();
        }
        effect.AddComponent<Animator>();
        effect.AddComponent<T>();
        return effect;
    }

    /// <summary>
    /// The script's fields point at components of this prefab, and Instantiate remaps such fields
    /// to the matching parts of each copy, so every ball drives its own body. The Rigidbody2D on a
    /// circle is what makes it move in the physics step.
    /// </summary>
    static GameObject Ball()
    {
        var ball = Prefab("Ball");
        var script = ball.AddComponent<BallScript>();
        script.rigid = ball.AddComponent<Rigidbody2D>();
        script.circle = ball.AddComponent<CircleCollider2D>();
        script.circle.radius = 0.1f;
        script.spr = ball.AddComponent<SpriteRenderer>();
        script.trail = ball.AddComponent<TrailRenderer>();
        return ball;
    }

    static GameObject Block()
    {
        // The name must keep containing Vuong, because Shown tells blocks from items by it; clones
        // are named BlockVuong(Clone).
        var block = Prefab("BlockVuong");
        block.tag = "Block";
        // A block is 0.95 wide in cells 1.03 apart, which leaves a 0.08 gap between neighbours.
        Box(block, 0.95f, 0.95f);
        block.AddComponent<Animator>();
        var script = block.AddComponent<BlockScript>();
        script.spr = block.AddComponent<SpriteRenderer>();
        script.txtHealth = Make("Health", block.transform).AddComponent<Text>();
        return block;
    }

    static GameObject Item()
    {
        var item = Prefab("Item");
        item.AddComponent<ItemScript>();
        Make("Sprite", item.transform).AddComponent<SpriteRenderer>();
        var circle = item.AddComponent<CircleCollider2D>();
        circle.radius = 0.3f;
        // A trigger, so balls pass through items and only OnTriggerEnter2D is sent.
        circle.isTrigger = true;
        item.AddComponent<Animator>();
        return item;
    }

    static Text Label(string name, Transform parent) => Make(name, parent).AddComponent<Text>();

    /// <summary>A button is named by the ControllerScript method that it calls.</summary>
    static GameObject ButtonFor(string word, Transform parent)
    {
        var button = Make(word, parent);
        button.AddComponent<Button>();
        return button;
    }

    static GameObject Popup(string name, Transform parent, out Transform panel)
    {
        var popup = Make(name, parent, false);
        popup.AddComponent<EndPopupScript>();
        panel = Make("Panel", popup.transform).transform;
        return popup;
    }

    /// <summary>
    /// A fixed order, shared by Shoot, Press and Screen; Screen prints the open popups in this
    /// order.
    /// </summary>
    static GameObject[] Popups(ControllerScript c) => new[] { c.objContinue, c.objGameOver, c.objRate, c.objAds };

    /// <summary>Press at the launch point, drag to the launch point less (x, y), release.</summary>
    public static void Aim(float x, float y)
    {
        // Example: with PosBall 0.5, Aim(1, -2) presses at (0.5, -4.44) and drags to (-0.5,
        // -2.44), which the stub camera treats as world points. SendMessage reaches the
        // controller's private mouse handlers too, and each call runs at once, between frames.
        var controller = StaticScript.instance.controller.gameObject;
        Vector3 launch = new Vector3(StaticScript.instance.PosBall, -4.44f);
        Input.mousePosition = launch;
        controller.SendMessage("OnMouseDown");
        Input.mousePosition = launch - new Vector3(x, y);
        controller.SendMessage("OnMouseDrag");
        controller.SendMessage("OnMouseUp");
    }

    /// <summary>One shot, then frames until the player may shoot again or a popup is open.</summary>
    public static void Shoot(float x, float y)
    {
        Aim(x, y);
        // Runs at most 300 s of scaled time, which is 15000 frames at timeScale 1 and fewer when
        // timeScale is raised. It stops as soon as StaticScript.isTouch is set or a popup is
        // active.
        Host.Run(300, () => StaticScript.instance.isTouch || Popups(StaticScript.instance.controller).Any(p => p.activeInHierarchy));
        Settle();
    }

    /// <summary>A button click: the open popups close and the public method of that name runs.</summary>
    public static bool Press(string word)
    {
        var c = StaticScript.instance.controller;
        // Only a public, parameterless method declared on ControllerScript itself matches. An
        // unknown word, an inherited method or one with parameters returns false before any popup
        // is closed.
        var method = typeof(ControllerScript).GetMethod(word, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, Type.EmptyTypes);
        if (method == null)
        {
            return false;
        }
        foreach (var popup in Popups(c))
        {
            // Deactivating a popup also drops its pending coroutines, before the method runs.
            popup.SetActive(false);
        }
        method.Invoke(c, null);
        Settle();
        return true;
    }

    /// <summary>Lets the tweens of a new row end.</summary>
    public static void Settle() => Host.Run(0.5f);

    /// <summary>The counters, the board (a block's health, an item's name, . where empty) and the open popups.</summary>
    public static string Screen()
    {
        var c = StaticScript.instance.controller;
        // The first line is the counter bar: each label as its name, then its text, for example "
        // turn 3", trimmed at both ends.
        var screen = new StringBuilder(Describe(c.txtTurn.transform.parent).Trim()).AppendLine();
        for (int i = 0; i < 56; i++)
        {
            // Each of the 56 cells is right-aligned in 6 characters, with a line break after every
            // seventh (i % 7 == 6, so after cells 6, 13 and so on up to 55); an empty cell shows a
            // dot.
            screen.Append((Shown(c.transform.GetChild(i)) ?? ".").PadLeft(6)).Append(i % 7 == 6 ? "\n" : "");
        }
        // Only the popups and the checkpoint label that are active in the hierarchy get a line,
        // each flattened to one line.
        foreach (var shown in Popups(c).Select(p => p.transform).Append(c.txtCheckpoint.transform).Where(t => t.gameObject.activeInHierarchy))
        {
            screen.AppendLine(Describe(shown).Replace("\n", " ").Trim());
        }
        return screen.ToString();
    }

    /// <summary>What a cell holds: a block's health, an item's name, or null when empty.</summary>
    public static string Shown(Transform cell)
    {
        var thing = cell.childCount == 0 ? null : cell.GetChild(0);
        // Only the cell's first child counts.
        return thing == null ? null : thing.name.Contains("Vuong") ? thing.GetComponent<BlockScript>().health.ToString() : thing.name;
    }

    static string Describe(Transform t)
    {
        // An inactive object contributes nothing, and its children are not visited. Otherwise a
        // Text shows as " name text", a Button as " [name]" and a popup root as "name:"; any other
        // object appears only through its children. Text is checked first. Example: an open
        // game-over popup with score 12 and best 30 gives "game over: score 12 best 30 [Replay]".
        string shown = !t.gameObject.activeInHierarchy ? string.Empty
            : t.GetComponent<Text>() is Text text ? " " + t.name + " " + text.text
            : t.GetComponent<Button>() != null ? " [" + t.name + "]"
            : t.GetComponent<EndPopupScript>() != null ? t.name + ":" : string.Empty;
        for (int i = 0; i < t.childCount && t.gameObject.activeInHierarchy; i++)
        {
            shown += Describe(t.GetChild(i));
        }
        return shown;
    }
}
