using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Does the host's part on the engine's stand-in: builds the game's scene as a scene file would
/// hold it, then plays standard input a line a step and prints the game's state after each.
/// </summary>
public static class Host
{
    /// <summary>
    /// This is 0.02 s. Play rounds a duration to a whole count of these frames, so a line starting
    /// "0.5" steps 25 frames.
    /// </summary>
    public const float Frame = 1 / 50f;

    public static GameObject player, leftHand, rightHand, camera, lamp;
    public static Launcher launcher;
    public static GameStatus gameStatus;
    public static NewGameButton newGameButton;
    public static QuitButton quitButton;
    public static Animator popperAnimator;
    public static SpriteRenderer sign;

    public static void Main()
    {
        // The invariant culture makes Status print '.' as the decimal mark whatever the machine's
        // locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Build();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // A blank line steps nothing and prints nothing.
            if (line.Trim().Length > 0)
            {
                Play(line);
                Console.WriteLine(Status());
            }
        }
    }

    /// <summary>
    /// A line is a time in seconds and the names held for it, stepped in frames of 1/50 s, or
    /// NewGame or Quit, which clicks that button.
    /// </summary>
    public static void Play(string line)
    {
        // RemoveEmptyEntries lets words be separated by several spaces. The line must hold at
        // least one word, or words[0] throws.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words[0] == "NewGame")
        {
            newGameButton.NewGame();
            return;
        }
        if (words[0] == "Quit")
        {
            quitButton.Quit();
            return;
        }
        // Hold replaces the whole held set, so any name left off this line is released. The engine
        // turns newly held names into button-down presses on the first frame stepped.
        Input.Hold(words.Skip(1).ToArray());
        // A time that rounds to zero or below steps no frame, but the new held keys still stay in
        // force for the next line.
        for (int frames = (int)Math.Round(double.Parse(words[0], CultureInfo.InvariantCulture) / Frame); frames > 0; frames--)
        {
            Engine.Step(Frame);
        }
    }

    public static string Status()
    {
        // Rotation is the stub's z angle, kept in [0, 360).
        Rigidbody2D body = player.GetComponent<Rigidbody2D>();
        Vector3 p = player.transform.position, c = camera.transform.position;
        return $"pos ({p.x:0.00}, {p.y:0.00}) rot {player.transform.eulerAngles.z:0} vel ({body.velocity.x:0.00}, {body.velocity.y:0.00}) spin {body.angularVelocity:0}"
            + $" | launching {launcher.launching} grabbing {launcher.grabbing} latching {launcher.latching} walking {launcher.walking} folding {launcher.folding}"
            + $" | hands {leftHand.GetComponent<Grabber>().grabbing} {rightHand.GetComponent<Grabber>().grabbing}"
            + $" | jumps {gameStatus.playerData.jumps} falls {gameStatus.playerData.falls} | camera ({c.x:0.00}, {c.y:0.00}, {c.z:0})"
            + $" | playerNear {popperAnimator.GetBool("playerNear")} | alpha {sign.color.a:0.00} | light {lamp.GetComponent<Light>().intensity:0.00}"
            + $" | scene {SceneManager.GetActiveScene().name}";
    }

    /// <summary>
    /// A fresh scene: the player on a ground block with a wall to its right, the camera, the game's
    /// status, the menu buttons, a popper, a sign that shows near the player and a pulsing light.
    /// Its first frame runs, so every Start has been called.
    /// </summary>
    public static void Build()
    {
        // Reset clears the scene, coroutines, time, input, prefs and the scene name, but not the
        // save file. A save left on disk is loaded again by GameStatus.Start on the first frame.
        Engine.Reset();

        // The player's box is 0.5 wide and 1 tall, so it spans y -0.5 to 0.5 and rests on the
        // ground's top at -0.5.
        player = Create("Player", 0, 0, null, 0.5f, 1);
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<SpriteRenderer>();
        GameObject head = Create("Head", 0, 0.6f, player.transform);
        HingeJoint2D leftArm = Create("LeftArm", -0.3f, 0.2f, player.transform).AddComponent<HingeJoint2D>();
        HingeJoint2D rightArm = Create("RightArm", 0.3f, 0.2f, player.transform).AddComponent<HingeJoint2D>();
        leftHand = CreateHand("LeftHand", -0.3f);
        rightHand = CreateHand("RightHand", 0.3f);
        launcher = player.AddComponent<Launcher>();
        // Each name must match a Launcher field exactly as spelled there, or Engine.Set fails on a
        // missing field.
        Set(launcher, "player", player, "head", head, "hand", leftHand.GetComponent<Grabber>(), "realHand", leftHand,
            "hand1", rightHand.GetComponent<Grabber>(), "realHand1", rightHand, "leftArmJoint", leftArm, "rightArmJoint", rightArm,
            "torqueMultipler", 1000f, "grabTime", 0.5f, "latchedGrabRadius", 1f, "leftArmFoldMinAngle", 0f, "leftArmFoldMaxAngle", 150f,
            "rightArmFoldMinAngle", -150f, "rightArmFoldMaxAngle", 0f, "leftMotorSpeed", 300f, "rightMotorSpeed", -300f);

        // Ground and wall sit on layer 10, one of the two layers Grabber's overlap test searches.
        // The wall spans x 3.5 to 4.5 and y -1 to 5.
        Create("Ground", 0, -1, null, 20, 1, 10).AddComponent<Rigidbody2D>();
        Create("Wall", 4, 2, null, 1, 6, 10).AddComponent<Rigidbody2D>();

        camera = Create("Main Camera", 0, 0, null);
        // z -10 matches FollowPlayer's default offset, so following starts without a jump in
        // depth.
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<FollowPlayer>();

        // GameStatus.Start looks up the Launcher, which already exists because the player was
        // built first.
        gameStatus = Create("GameStatus", 0, 0, null).AddComponent<GameStatus>();
        Create("SceneLoader", 0, 0, null).AddComponent<SceneLoader>();
        newGameButton = Create("NewGameButton", 0, 0, null).AddComponent<NewGameButton>();
        quitButton = Create("QuitButton", 0, 0, null).AddComponent<QuitButton>();

        // The popper's box spans x 1.05 to 1.55 and the player's spans -0.25 to 0.25, so they do
        // not overlap at the start.
        GameObject popper = Create("Popper", 1.3f, 0, null, 0.5f, 0.5f);
        popper.GetComponent<BoxCollider2D>().isTrigger = true;
        popperAnimator = popper.AddComponent<Animator>();
        Set(popper.AddComponent<Popper>(), "animator", popperAnimator);

        // The sign sits 3 units left of the player, inside the 4-unit distance given to
        // ProximityShow.
        GameObject signObject = Create("Sign", -3, 0, null, 1, 1);
        sign = signObject.AddComponent<SpriteRenderer>();
        Set(signObject.AddComponent<ProximityShow>(), "distance", 4f);

        lamp = Create("Lamp", 0, 3, null);
        Set(lamp.AddComponent<Pulse>(), "light", lamp.AddComponent<Light>(), "maxWaitTime", 2f);

        // This single step also moves time and physics on by one frame before any input line is
        // read.
        Engine.Step(Frame);
    }

    /// <summary>
    /// x and y are an offset added to the parent's world position without rotation. A width of 0
    /// adds no collider.
    /// </summary>
    static GameObject Create(string name, float x, float y, Transform parent, float width = 0, float height = 0, int layer = 0)
    {
        GameObject gameObject = new GameObject(name) { layer = layer };
        // The parent is set before the position, so the position setter stores a local offset
        // against that parent.
        gameObject.transform.parent = parent;
        gameObject.transform.position = new Vector2(x, y) + (parent == null ? Vector2.zero : parent.position);
        if (width > 0)
        {
            gameObject.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        }
        return gameObject;
    }

    static GameObject CreateHand(string name, float x)
    {
        GameObject hand = Create(name, x, 0.5f, player.transform, 0.2f, 0.2f);
        hand.AddComponent<Rigidbody2D>();
        // Both joints start disabled, and Grabber.Start finds them through GetComponent on the
        // first frame.
        hand.AddComponent<SpringJoint2D>().enabled = false;
        hand.AddComponent<FixedJoint2D>().enabled = false;
        hand.AddComponent<Grabber>().hand = hand;
        return hand;
    }

    static void Set(object target, params object[] fieldsAndValues)
    {
        // Arguments come in name/value pairs. An odd count throws on the last i + 1.
        for (int i = 0; i < fieldsAndValues.Length; i += 2)
        {
            Engine.Set(target, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
        }
    }
}
