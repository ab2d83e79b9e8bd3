// The host that the engine would be: it builds GameplayScene in code from the project's classes, with
// named blank placeholders for art, and plays it from typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using Dan.Demo;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds GameplayScene from code and drives it from text commands. The static fields point at the
/// objects of the latest build, so Run and Status read the current scene. Each load of the scene
/// replaces them.
/// </summary>
public static class Host
{
    public static int loads;
    public static GameObject player, guard, building, prompt, scoreManager, ui, tutorial, menu;

    public static void Start()
    {
        // Number and the 0.00 formats in Status then use a dot as the decimal mark, whatever the
        // machine's culture.
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        Engine.Reset();
        loads = 0;
        Engine.scenes["GameplayScene"] = BuildGameplayScene;
        // LoadScene only records the name, and the EndFrame call then runs the builder at once.
        // That way player and the other fields are set before the first Run, which would otherwise
        // start on a null player.
        SceneManager.LoadScene("GameplayScene");
        Engine.EndFrame();
    }

    /// <summary>
    /// Positions are local to parent. A box collider is added only when width is above zero, so a
    /// caller that wants one must also pass height, which defaults to 0.
    /// </summary>
    static GameObject Make(string name, float x, float y, GameObject parent = null, string tag = "Untagged", float width = 0, float height = 0, bool trigger = false)
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.parent = parent?.transform;
        go.transform.localPosition = new Vector3(x, y, 0);
        if (width > 0)
        {
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(width, height);
            box.isTrigger = trigger;
        }
        return go;
    }

    /// <summary>
    /// setUp fills the component's fields right after it is added. Scripts' Start runs only in a
    /// later Engine.Step, so by then they see these values.
    /// </summary>
    static T Add<T>(GameObject go, Action<T> setUp) where T : Component
    {
        T component = go.AddComponent<T>();
        setUp(component);
        return component;
    }

    static TMP_Text Text(string name, GameObject parent) => Make(name, 0, 0, parent).AddComponent<TMP_Text>();

    /// <summary>
    /// A Food-tagged prefab with a 0.5 trigger box. As a prefab it gets no callbacks and is not
    /// counted by food= in Status. A copy made by Instantiate does not carry the prefab mark, so it
    /// is in the scene and is counted.
    /// </summary>
    static GameObject Food(string name)
    {
        GameObject food = Engine.Prefab(Make(name, 0, 0, null, "Food", 0.5f, 0.5f, true));
        Add<FoodScript>(food, f => f.foodName = name);
        return food;
    }

    /// <summary>
    /// The spawner is a child of a prefab root, so it stays out of the scene until the chunk is
    /// copied. The food prefabs lie outside the copied tree, so a copy's spawner still points at
    /// the same shared prefabs.
    /// </summary>
    static GameObject Chunk(string name, params GameObject[] foods)
    {
        GameObject chunk = Engine.Prefab(Make(name, 0, 0));
        Add<FoodSpawner>(Make("FoodSpawner", 0, 0, chunk), s => s.foodObjects = foods);
        return chunk;
    }

    static GameObject Mark(string name, GameObject parent, float x, float y)
    {
        GameObject mark = Make(name, x, y, parent);
        mark.AddComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
        return mark;
    }

    /// <summary>The ground from -14 to 45, a wall 3 high from -14 to -8.5, the hideout at -6, the player at 0, the
    /// building's ramp from 6 to 8, food at 13 and 17, the hiding object at 22, the guard from 25 to 31.</summary>
    static void BuildGameplayScene()
    {
        loads++;
        int ground = LayerMask.NameToLayer("Ground");
        // Centre 15.5 and width 59 give x from -14 to 45. Centre -0.5 and height 1 put the top at
        // 0, where the other boxes rest.
        Make("Ground", 15.5f, -0.5f, null, "Untagged", 59, 1).layer = ground;
        Make("Wall", -11.25f, 1.5f, null, "Untagged", 5.5f, 3).layer = ground;

        player = Make("Player", 0, 0.5f, null, "Player", 0.8f, 1);
        // Layer 8 is "Player" in the layer table, so it matches GetMask("Player") on the guard (1
        // << 8 = 256).
        player.layer = 8;
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<SpriteRenderer>();
        player.AddComponent<Animator>();
        // The file is read from the program's folder at every build. If it is missing,
        // File.ReadAllText throws and the load fails.
        string asset = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayerControls.inputactions"));
        Add<PlayerInput>(player, p => p.actions = InputActionAsset.FromJson(asset));
        Add<PlayerCharacterController>(player, c =>
        {
            // GroundCheck sits on the box's bottom edge, and WallCheck sits just past its right
            // edge at 0.4. Transform multiplies local offsets by localScale, so a negative x scale
            // moves WallCheck to the left side.
            c.groundCheck = Make("GroundCheck", 0, -0.5f, player).transform;
            c.wallCheck = Make("WallCheck", 0.5f, 0, player).transform;
            c.groundLayer = c.wallLayer = LayerMask.GetMask("Ground");
        });
        player.AddComponent<PlayerFoodScript>();

        GameObject bush = Make("Bush", 22, 0.75f, null, "ObjectForHiding", 1.5f, 1.5f, true);
        prompt = Make("Prompt", 0, 1, bush);
        Add<TMP_Text>(prompt, t => { t.text = "Hide"; t.enabled = false; });

        // Trigger box x 6 to 12, y 0 to 4. The 0.8-wide player box starts to overlap it once the
        // player's centre passes 5.6.
        building = Make("Building", 9, 2, null, "Untagged", 6, 4, true);
        building.AddComponent<SpriteRenderer>();
        Add<BuildingFadeScript>(building, b =>
        {
            b.outsideTransform = Make("Outside", 6, 0.5f).transform;
            b.insideTransform = Make("Inside", 8, 0.5f).transform;
        });

        GameObject apple = Food("Apple"), bread = Food("Bread"), cheese = Food("Cheese");
        Add<ChunkSpawner>(Make("ChunkSpawner", 13, 0.5f), s => s.chunks = new[] { Chunk("ChunkA", apple, bread), Chunk("ChunkB", cheese) });
        Add<FoodSpawner>(Make("FoodSpawner", 17, 0.5f), s => s.foodObjects = new[] { apple, bread, cheese });

        guard = Make("Guard", 25, 0.5f, null, "Untagged", 0.8f, 1);
        guard.layer = LayerMask.NameToLayer("Enemy");
        guard.AddComponent<Rigidbody2D>();
        guard.AddComponent<Animator>();
        Add<EnemyAIScript>(guard, e =>
        {
            e.patrolPoints = new List<Transform> { Make("PatrolPointA", 31, 0.5f).transform, Make("PatrolPointB", 25, 0.5f).transform };
            e.patrolPoints.ForEach(p => p.gameObject.AddComponent<PatrolPointScript>());
            e.eyeTransform = Make("Eye", 0.3f, 0.3f, guard).transform;
            e.questionMark = Mark("QuestionMark", guard, 0, 1);
            e.exclamationPoint = Mark("ExclamationPoint", guard, 0, 1.2f);
            e.visionConeRenderer = guard.AddComponent<LineRenderer>();
            e.animators = new[] { new RuntimeAnimatorController { name = "GuardA" }, new RuntimeAnimatorController { name = "GuardB" } };
            // 256 matches the player's layer 8. Only Ground blocks sight, so the bush and the
            // building, on layer 0, do not.
            e.playerLayer = LayerMask.GetMask("Player");
            e.obstructionLayers = LayerMask.GetMask("Ground");
        });

        Make("Hideout", -6, 1, null, "Hideout", 2, 2, true);

        // This object has no TMP_Text of its own, so GetComponentInChildren in Status finds
        // TimerText.
        scoreManager = Make("ScoreManager", 0, 0, null, "ScoreManager");
        Add<ScoreScript>(scoreManager, s =>
        {
            s.timerText = Text("TimerText", scoreManager);
            s.leaderboardShowcase = scoreManager.AddComponent<LeaderboardShowcase>();
        });
        Make("ScoreSave", 0, 0, null, "ScoreSave").AddComponent<ScoreSave>();

        ui = Make("UI", 0, 0, null, "UI");
        tutorial = Make("Tutorial", 0, 0, ui);
        tutorial.SetActive(false);
        menu = Make("Menu", 0, 0, ui);
        Add<UIScript>(ui, u =>
        {
            u.bestScore = Text("BestScore", ui);
            u.currentScore = Text("CurrentScore", ui);
            u.tutorialObject = tutorial;
            u.menuObject = menu;
            u.normalMenu = new Sprite { name = "normalMenu" };
            u.playMenu = new Sprite { name = "playMenu" };
            u.quitMenu = new Sprite { name = "quitMenu" };
            u.tutMenu = new Sprite { name = "tutMenu" };
            menu.AddComponent<Image>().sprite = u.normalMenu;
        });
        // UI has no Animator itself. The search in Status skips the inactive Tutorial and reaches
        // this one, provided no earlier child gains an Animator.
        Make("WinAnimation", 0, 0, ui).AddComponent<Animator>();
    }

    /// <summary>Carries out one typed command; returns the line to print, if any.</summary>
    public static string Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var input = player.GetComponent<PlayerInput>();
        switch (words.Length > 0 ? words[0] : "")
        {
            // This only holds the value and sends no message, so "Move 1 0" stays held until the
            // next Move. A word that float.Parse cannot read throws.
            case "Move" when words.Length == 3:
                input.SetValue("Move", new Vector2(Number(words[1]), Number(words[2])));
                return null;
            // Press sets the held value, then sends "On" plus the name with an InputValue. It
            // sends for a press, and for a release only when the action's interactions ask for it.
            // In both cases the current map must have the action and input must still be active.
            case "Jump" or "Sprint" or "Crouch" or "Hide" or "Esc" when words.Length == 2 && words[1] is "0" or "1":
                input.Press(words[0], words[1] == "1");
                return null;
            // Each step is 0.02 s, so "wait 50" moves t by 1.00. The loop stops early once the
            // game quits, and a count of 0 or less just reports.
            case "wait" when words.Length == 2 && int.TryParse(words[1], out int frames):
                for (int i = 0; i < frames && !Engine.quit; i++) Engine.Step();
                return Status();
            // Each script on UI and ScoreManager that has a method of that name runs it; scripts
            // without one are passed over.
            case "click" when words.Length == 2:
                ui.SendMessage(words[1]);
                scoreManager.SendMessage(words[1]);
                return null;
            default:
                return "unknown command: " + line;
        }
    }

    static float Number(string word) => float.Parse(word);

    static float Alpha(GameObject mark) => mark.GetComponent<SpriteRenderer>().color.a;

    /// <summary>One line of what a player would see.</summary>
    public static string Status()
    {
        Vector3 p = player.transform.position, g = guard.transform.position;
        var e = guard.GetComponent<EnemyAIScript>();
        // food= counts only active, in-scene Food objects, so the prefabs are left out. The
        // leaderboard list is static, so it outlives reloads and Engine.Reset.
        return $"t={Time.time:0.00} player=({p.x:0.00},{p.y:0.00}) facing={(player.transform.localScale.x > 0 ? "right" : "left")} layer={player.layer} sprite={(player.GetComponent<SpriteRenderer>().enabled ? "on" : "off")}"
            + $" prompt={(prompt.GetComponent<TMP_Text>().enabled ? "on" : "off")} guard=({g.x:0.00},{g.y:0.00}) question={Alpha(e.questionMark):0.00} exclamation={Alpha(e.exclamationPoint):0.00}"
            + $" building={Alpha(building):0.00} food={GameObject.FindGameObjectsWithTag("Food").Length}"
            + $" timer=\"{scoreManager.GetComponentInChildren<TMP_Text>().text}\" best=\"{ui.GetComponent<UIScript>().bestScore.text}\" current=\"{ui.GetComponent<UIScript>().currentScore.text}\""
            + $" win={(ui.GetComponentInChildren<Animator>().parameters.ContainsKey("Win") ? "yes" : "no")} loads={loads} tutorial={(tutorial.activeInHierarchy ? "open" : "closed")}"
            + $" menu={menu.GetComponent<Image>().sprite.name} leaderboard=[{string.Join(",", LeaderboardShowcase.board)}]";
    }
}
