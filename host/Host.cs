// The console host: it plays Unity's part for the game in src/. It builds the scenes StartMenu, Battle,
// SinglePlayer and UI in code (there are no scene files), sets their serialized fields as the inspector
// would, runs the frames, feeds the mouse, keys and UI buttons from typed commands and prints the screen.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Its fields round, players, boards and heroes are filled by BuildBattle and read by MouseOn and
/// Screen, so the battle scene must be built before commands or screens that use them.
/// </summary>
public class Host
{
    // What the prefab files would hold, in the order of the choosing buttons: name, type, Mana, MaxHp,
    // Dmg, depth and the copies that a deck gets (typeNum).
    static readonly (string name, string type, int mana, int hp, int dmg, int depth, int copies)[] Troops =
    {
        ("Soldier", "plain", 1, 2, 2, 1, 3), ("Trooper", "trooper", 2, 3, 2, 1, 3), ("Sniper", "sniper", 3, 2, 4, 1, 2),
        ("Gatling gunner", "gatlinggunner", 4, 4, 1, 1, 2), ("Medic", "medic", 2, 3, 2, 1, 2), ("Guard", "plain", 3, 6, 1, 2, 2),
    };
    /// <summary>
    /// Instance fields of any visibility, so private serialized fields are found too; static fields
    /// are not, and neither are private fields declared on a base class.
    /// </summary>
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Null until a battle scene is first built; a command that reads them before then, such as
    /// clicking a hero, throws, and Main prints the error.
    /// </summary>
    public RoundControl round;
    public Player[] players;
    public BoardMovement[] boards;
    public Transform[] heroes;
    /// <summary>
    /// Set through Application.quitting; Main checks it only before reading the next line, so the
    /// command that quits still prints its screen.
    /// </summary>
    public bool quit;
    /// <summary>
    /// Filled by BuildUI and read by Screen and by the select and type commands.
    /// </summary>
    TextMeshProUGUI sampleText;
    TMP_Dropdown[] dropdowns;
    InputField digit, phone;
    /// <summary>
    /// Build sets it when a scene is built during a frame, which tells Frame to run one more.
    /// </summary>
    bool loaded;

    // A TMP input field: it hands each typed character to its validator, which edits the text.
    class InputField
    {
        public TMP_InputValidator validator;
        public string text = "";
        /// <summary>
        /// Passed by reference to the validator, which may move it; it starts at 0.
        /// </summary>
        public int caret;
    }

    /// <summary>
    /// The builder is registered before LoadScene because the load happens only at the end of the
    /// first frame, which calls Build; the extra frame that Frame then runs gives the new scene its
    /// Start and first Update.
    /// </summary>
    public Host(string scene = "StartMenu")
    {
        EngineLoop.BuildScene = Build;
        Application.quitting += () => quit = true;
        SceneManager.LoadScene(scene);
        Frame();
    }

    public static void Main(string[] args)
    {
        // The first argument, if given, names the starting scene, e.g. Battle.
        var host = new Host(args.Length > 0 ? args[0] : "StartMenu");
        Console.WriteLine(host.Screen());
        string line;
        // Stops when the game quits or input ends, when ReadLine gives null.
        while (!host.quit && (line = Console.ReadLine()) != null)
        {
            // Blank lines are skipped because words[0] would throw on them.
            if (line.Trim() == "") continue;
            try
            {
                Console.WriteLine(host.Run(line));
            }
            catch (Exception e)
            {
                // After the message the loop goes on; frames the command ran before the throw are
                // not undone.
                Console.WriteLine("error: " + e.Message);
            }
        }
    }

    /// <summary>Applies one command's input for a frame (wait: for that much game time) and returns the screen.</summary>
    public string Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "press":
                // 'press Name 2 5' calls a public method Name that has two parameters, passing 2
                // and 5 as ints.
                Press(words[1], words.Skip(2).Select(w => (object)int.Parse(w)).ToArray());
                break;
            case "click":
                // The target is 'hero1' or 'hero2', a hand or board card (see MouseOn), or 'none'.
                // A third word 'right' gives the right button (1); anything else gives the left
                // (0).
                Input.mousePosition = MouseOn(words[1]);
                Input.pressedButton = words.Length > 2 && words[2] == "right" ? 1 : 0;
                break;
            case "key":
                // Input.GetKeyDown matches it by name, for the next frame only.
                Input.pressedKey = words[1];
                break;
            case "wait":
                // The bound is recomputed on each pass and compared as a float, so 'wait 1.5' runs
                // 90 frames and 'wait 0.01' runs 1; the frame after the switch adds one more.
                for (int i = 0; i < float.Parse(words[1]) * 60; i++) Frame();
                break;
            case "select":
                // Dropdowns are numbered from 1 in BuildUI's order, so 'select 2 0' sets the one
                // with a placeholder to 0.
                dropdowns[int.Parse(words[1]) - 1].value = int.Parse(words[2]);
                break;
            case "type":
                // Any field name other than 'digit' types into the phone field.
                var field = words[1] == "digit" ? digit : phone;
                // The rest of the line is rejoined with single spaces, so spaces reach the
                // validator too. Each character goes through Validate, which edits text and caret;
                // its return value is ignored here.
                foreach (char c in string.Join(" ", words.Skip(2)))
                    field.validator.Validate(ref field.text, ref field.caret, c);
                break;
            default:
                return "unknown command: " + line;
        }
        // This frame's Update calls read the input set above; EngineLoop clears the button and key
        // at the end of the frame, so a press counts once.
        Frame();
        return Screen();
    }

    // A scene loaded at the end of a frame shows from its first frame on.
    void Frame()
    {
        // Reset first so that only a load during this frame asks for the extra one; a load during
        // the extra frame shows from the next command's frame.
        loaded = false;
        EngineLoop.Frame();
        if (loaded) EngineLoop.Frame();
    }

    // A UI button: the public method of an active behaviour of the scene.
    void Press(string name, object[] args)
    {
        // Behaviours are searched in the engine's object order. The first whose type has a public
        // method with that name and that many parameters is called, and no other.
        foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            var method = behaviour.GetType().GetMethod(name);
            if (method == null || method.GetParameters().Length != args.Length) continue;
            try
            {
                method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                // An exception inside the method is printed, and the press still counts.
                Debug.Log(e.InnerException);
            }
            return;
        }
        // Printed ahead of the screen that Run returns.
        Console.WriteLine("no button " + name);
    }

    // Screen (x, y) is the table's (x, z), seen from above.
    Vector3 MouseOn(string target)
    {
        // 'none', the default, aims at table point (40, 0).
        var p = new Vector3(40, 0, 0);
        // In 'hero2' the fifth character selects heroes[1].
        if (target.StartsWith("hero")) p = heroes[target[4] - '1'].position;
        else if (target != "none")
        {
            // 'h1:3' is player 1's hand card 3, and 'b2:0' is player 2's board card 0. The first
            // character picks hand ('h') or board (anything else), the second picks the player,
            // and everything from the fourth character on is the index; the third is never read.
            int side = target[1] - '1', index = int.Parse(target.Substring(3));
            p = (target[0] == 'h' ? players[side].inHand[index] : boards[side].cards[index]).transform.position;
        }
        // Height is dropped and the table's z becomes the screen's y, as Camera.ScreenPointToRay
        // reads it.
        return new Vector3(p.x, p.z, 0);
    }

    /// <summary>
    /// EngineLoop calls this at the end of a frame, after the old scene's root objects are
    /// destroyed; an unknown name builds nothing but still sets loaded.
    /// </summary>
    void Build(string scene)
    {
        loaded = true;
        if (scene == "StartMenu") new GameObject("Menu").AddComponent<UIManager>();
        if (scene == "Battle" || scene == "SinglePlayer") BuildBattle(scene == "Battle");
        if (scene == "UI") BuildUI();
    }

    /// <summary>
    /// round is created first because Canvas and Text set fields on it.
    /// </summary>
    void BuildBattle(bool twoPlayers)
    {
        round = new GameObject("RoundControl").AddComponent<RoundControl>();
        round.isDoublePlayer = twoPlayers;
        var prefabs = new GameObject("Prefabs");
        // Inactive, so the card templates under it never Start or Update, are not found by
        // FindObjectsOfType and are never hit by rays. Instantiate makes copies that are root
        // objects and keep the card's own active flag (true), so the copies do run.
        prefabs.SetActive(false);
        // typeObj and typeNum are parallel arrays in Troops order; index 2, for example, is the
        // Sniper with 2 copies.
        Set(round, "typeObj", Troops.Select(t => CardPrefab(prefabs, t.name, t.type, t.mana, t.hp, t.dmg, t.depth, false)).ToArray());
        Set(round, "typeNum", Troops.Select(t => t.copies).ToArray());
        // The mana card costs 0, has 1 hp, deals no damage, has depth 1 and is flagged isMana.
        Set(round, "manaCard", CardPrefab(prefabs, "Mana", "plain", 0, 1, 0, 1, true));
        players = new Player[2];
        boards = new BoardMovement[2];
        heroes = new Transform[2];
        for (int i = 0; i < 2; i++)
        {
            // Player 1 sits at -z, player 2 at +z and turned round.
            string n = (i + 1).ToString();
            // With side -1, player 1's board sits at z -3, the hand at (8, 0, -12) and the hero at
            // z -8; player 2 gets the mirror of each.
            float side = i == 0 ? -1 : 1;
            // 0 or 180 degrees about y; at 180 the local x and z change sign.
            var turned = Quaternion.Euler(0, i * 180, 0);
            var player = new GameObject("Player " + n);
            // Players start inactive: their behaviours neither Start nor Update until activated,
            // and Screen omits the player lines until player 1 is active.
            player.SetActive(false);
            var board = new GameObject("Board " + n);
            board.transform.localPosition = new Vector3(0, 0, 3 * side);
            board.transform.localRotation = turned;
            var hand = new GameObject("Hand " + n);
            hand.transform.localPosition = new Vector3(-8 * side, 0, 12 * side);
            hand.transform.localRotation = turned;
            // The end of the hand, where the first card comes to rest.
            Child(hand, "End", new Vector3(-17, 0, 0)).AddComponent<SphereCollider>();
            var hero = Child(player, "Hero", new Vector3(0, 0, 8 * side));
            hero.tag = "Player";
            hero.AddComponent<SphereCollider>().radius = 1;
            heroes[i] = hero.transform;

            var p = players[i] = player.AddComponent<Player>();
            p.playerNum = i;
            p.roundController = round;
            p.board = board;
            // Private serialized fields go through Set; public ones are assigned directly.
            Set(p, "hand", hand);
            Set(p, "hpText", Child(player, "HP").AddComponent<TextMeshPro>());
            p.hitParticles = Child(player, "Hit").AddComponent<ParticleSystem>();
            boards[i] = board.AddComponent<BoardMovement>();
            Set(boards[i], "Board", board.transform);
            Set(boards[i], "player", player);
            // The field names carry the player number: for i = 0 they are board1, hand1, player1,
            // player1Obj and camera P1.
            Set(round, "board" + n, board);
            Set(round, "hand" + n, hand);
            Set(round, "player" + n, player);
            Set(round, "player" + n + "Obj", hero);
            Set(round, "P" + n, new GameObject("Camera P" + n).AddComponent<CinemachineVirtualCamera>());
        }
        var battle = Canvas("battleCanvas", null);
        // Each text is a child named after the RoundControl field it fills.
        foreach (var field in new[] { "manaUI", "hpUI", "playerName" }) Text(battle, field);
        var ending = Canvas("endingCanvas", null);
        Text(ending, "winnerText");
        Child(ending, "EndGame").AddComponent<UIManager>();
        var choose = Canvas("chooseCardCanvas", null);
        Text(choose, "choosingPlayerText");
        // A child of the choosing canvas, so it is inactive in the hierarchy whenever that canvas
        // is; Screen reads its x position.
        var options = Canvas("optionsCanvas", choose);
        // One button per troop in Troops order; Screen reads each Image's colour to find the
        // selected ones.
        Set(round, "buttons", Troops.Select(t =>
        {
            var button = Child(options, t.name);
            button.AddComponent<UnityEngine.UI.Image>();
            return button;
        }).ToArray());
    }

    /// <summary>
    /// Builds a card template under holder with the components and children a card prefab would
    /// carry, and its stats as serialized values.
    /// </summary>
    static GameObject CardPrefab(GameObject holder, string name, string type, int mana, int hp, int dmg, int depth, bool isMana)
    {
        var g = Child(holder, name);
        g.tag = "card";
        var card = g.AddComponent<Card>();
        var status = g.AddComponent<CardStatus>();
        g.AddComponent<Animator>();
        g.AddComponent<SphereCollider>().radius = 0.8f;
        // Just ahead of the leading edge: a card in the hand slides along its -x until they meet something.
        Set(card, "p1", Child(g, "p1", new Vector3(-1, 0, 0.3f)).transform);
        Set(card, "p2", Child(g, "p2", new Vector3(-1, 0, -0.3f)).transform);
        Set(card, "light", Child(g, "light"));
        foreach (var field in new[] { "hitParticles", "healParticles", "rifleShots", "gunFire" })
            Set(card, field, Child(g, field).AddComponent<ParticleSystem>());
        Set(card, "isMana", isMana);
        card.type = type;
        // The shown numbers live in these TextMeshPro children, which Describe reads.
        foreach (var field in new[] { "mana", "hp", "dmg" })
            Set(status, field, Child(g, field).AddComponent<TextMeshPro>());
        Set(status, "Mana", mana);
        Set(status, "MaxHp", hp);
        Set(status, "Dmg", dmg);
        Set(status, "depth", depth);
        return g;
    }

    /// <summary>
    /// Builds the dropdown sample with its text and two dropdowns, plus two input fields that exist
    /// only in the host.
    /// </summary>
    void BuildUI()
    {
        var g = new GameObject("Dropdown sample");
        var sample = g.AddComponent<DropdownSample>();
        sampleText = Child(g, "Text").AddComponent<TextMeshProUGUI>();
        Set(sample, "text", sampleText);
        dropdowns = new[] { "dropdownWithoutPlaceholder", "dropdownWithPlaceholder" }.Select(field =>
        {
            var dropdown = Child(g, field).AddComponent<TMP_Dropdown>();
            Set(sample, field, dropdown);
            return dropdown;
        }).ToArray();
        // The placeholder shows until a value is chosen.
        dropdowns[1].value = -1;
        // These are not scene objects; each UI build replaces them with empty ones.
        digit = new InputField { validator = new TMP_DigitValidator() };
        phone = new InputField { validator = new TMP_PhoneNumberValidator() };
    }

    /// <summary>
    /// A canvas named after the RoundControl field it fills, placed at the root when parent is
    /// null.
    /// </summary>
    GameObject Canvas(string field, GameObject parent)
    {
        var canvas = parent == null ? new GameObject(field) : Child(parent, field);
        Set(round, field, canvas);
        return canvas;
    }

    void Text(GameObject canvas, string field) => Set(round, field, Child(canvas, field).AddComponent<TextMeshProUGUI>());

    /// <summary>
    /// The parent is set first, which keeps the world position; the local position and rotation set
    /// afterwards make the given values relative to the parent.
    /// </summary>
    static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
    {
        var g = new GameObject(name);
        g.transform.parent = parent.transform;
        g.transform.localPosition = localPosition;
        g.transform.localRotation = Quaternion.identity;
        return g;
    }

    // Serialized fields are set by name, as the engine's loader does.
    static void Set(object target, string field, object value) => target.GetType().GetField(field, Fields).SetValue(target, value);
    /// <summary>
    /// As with Set, a field name the type lacks gives a NullReferenceException, and a wrong T gives
    /// an InvalidCastException.
    /// </summary>
    static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, Fields).GetValue(target);

    /// <summary>What the screen shows, in a few lines.</summary>
    public string Screen()
    {
        string scene = SceneManager.GetActiveScene().name;
        var s = new StringBuilder("[" + scene + "]");
        if (scene == "UI")
            s.Append($" {sampleText.text.Replace("\n", " ")}\ndigit field: {digit.text}\nphone field: {phone.text}");
        if (scene != "Battle" && scene != "SinglePlayer") return s.ToString();
        if (Get<GameObject>(round, "chooseCardCanvas").activeSelf)
        {
            var buttons = Get<GameObject[]>(round, "buttons");
            // Indices of the buttons whose Image colour equals cyan, compared field by field.
            var selected = Enumerable.Range(0, buttons.Length)
                .Where(i => buttons[i].GetComponent<UnityEngine.UI.Image>().color.Equals(Color.cyan));
            s.Append($" choosing: {Get<TextMeshProUGUI>(round, "choosingPlayerText").text} | selected: {string.Join(" ", selected)}"
                + $" | options at {(int)-Get<GameObject>(round, "optionsCanvas").transform.localPosition.x / 250}");
        }
        if (round.battling)
            s.Append($" {players[round.PlayerTurn].name}'s turn | camera {(Get<CinemachineVirtualCamera>(round, "P1").enabled ? "P1" : "P2")}"
                + $" | UI: {Get<TextMeshProUGUI>(round, "playerName").text}, {Get<TextMeshProUGUI>(round, "manaUI").text}, {Get<TextMeshProUGUI>(round, "hpUI").text}");
        if (players[0].gameObject.activeSelf)
            foreach (var (p, i) in players.Select((p, i) => (p, i)))
                s.Append($"\n{p.name}: HP {p.playerhp}, mana {p.mana} | hand: {string.Join(", ", p.inHand.Select(Describe))}"
                    + $" | board: {string.Join(", ", boards[i].cards.Take(boards[i].count + 1).Select(c => Describe(c) + " actions " + c.GetComponent<Card>().actions))}");
        if (Get<GameObject>(round, "endingCanvas").activeSelf) s.Append("\n" + Get<TextMeshProUGUI>(round, "winnerText").text);
        return s.ToString();
    }

    /// <summary>
    /// Gives the name without '(Clone)' and the numbers as the card's texts show them, not the
    /// stored stats.
    /// </summary>
    static string Describe(GameObject card)
    {
        var status = card.GetComponent<CardStatus>();
        return $"{card.name.Replace("(Clone)", "")} cost {Get<TextMeshPro>(status, "mana").text} hp {Get<TextMeshPro>(status, "hp").text} dmg {Get<TextMeshPro>(status, "dmg").text}";
    }
}
