// Plays Unity's part: loads the first scene of the build, runs frames and takes input typed on stdin.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Time step passed to every Engine.Run and gesture call: one thirtieth of a second.
    /// </summary>
    const float Frame = 1f / 30f;

    public static int Main()
    {
        // The debug flag is set only when the variable is exactly "1"; any other value, or none,
        // clears it.
        Debug.isDebugBuild = Environment.GetEnvironmentVariable("LONEWOLF_DEVELOPMENT_BUILD") == "1";
        Engine.RegisterBuilders(typeof(BuildSettings).Assembly);
        // Needs at least one scene in the build list, or the index throws.
        Application.LoadLevel(BuildSettings.Scenes[0]);
        Engine.Run(0.5f, Frame);
        // All of stdin is read before any command runs; without redirected input nothing is read,
        // and the idle path below is taken.
        var lines = new List<string>();
        if (Console.IsInputRedirected)
            for (string line; (line = Console.ReadLine()) != null;)
                lines.Add(line);
        // No commands: run three seconds, print the screen once, and exit with 0.
        if (lines.Count == 0)
        {
            Engine.Run(3f, Frame);
            Show();
            return 0;
        }
        foreach (string line in lines)
        {
            // Empty entries are dropped, so repeated spaces never produce empty words and a blank
            // line is skipped.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            Console.WriteLine("> " + line.Trim());
            switch (words[0])
            {
                case "click":
                    // Joins every word after the command back into one target, so "click Start
                    // Game" looks up "Start Game".
                    Act(new[] { words[0], string.Join(" ", words.Skip(1)) }, 2, go => UICamera.Click(go));
                    break;
                case "drag":
                    Act(words, 4, go => UICamera.Drag(go, new Vector2(Number(words[2]), Number(words[3]))));
                    break;
                case "hold":
                    // Holds for words[2] seconds only if the press was accepted, and always
                    // releases afterwards.
                    Act(words, 3, go =>
                    {
                        if (UICamera.Press(go, true))
                            Engine.Run(Number(words[2]), Frame);
                        UICamera.Press(go, false);
                    });
                    break;
                case "swipe":
                    Act(words, 5, go => Input.Swipe(ScreenPoint(go), new Vector2(Number(words[2]), Number(words[3])), Number(words[4]), Frame));
                    break;
                case "twist":
                    Act(words, 4, go => go.GetComponent<RotationGestureRecognizer>().Twist(ScreenPoint(go), Number(words[2]), Number(words[3]), Frame));
                    break;
                case "key":
                    // The key name is matched ignoring case; an unknown name or a missing word
                    // throws.
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    break;
                case "wait":
                    Engine.Run(Number(words[1]), Frame);
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    Application.Quit();
                    // Returns at once, skipping the settling run that other commands get.
                    return 0;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
            // Lets each command's effects settle for 0.1 s before the next one, then stops if the
            // app began quitting.
            Engine.Run(0.1f, Frame);
            if (Application.isQuitting)
                return 0;
        }
        return 0;
    }

    static float Number(string text)
    {
        // Invariant culture parses "0.5" the same in every locale; malformed text throws.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    static void Act(string[] words, int count, Action<GameObject> action)
    {
        // The count includes the command word, so drag needs its target plus two numbers.
        if (words.Length < count)
        {
            Console.WriteLine("missing arguments");
            return;
        }
        GameObject target = FindTarget(words[1]);
        if (target == null)
            Console.WriteLine("no active object named " + words[1]);
        else
            action(target);
    }

    /// <summary>Where the object (its collider, if it has one) is on screen, seen by the main camera, or else by the deepest camera that shows its layer.</summary>
    static Vector2 ScreenPoint(GameObject go)
    {
        // OrderBy puts the main camera last, and ThenBy puts the deepest camera last among the
        // others, so Last picks the main camera when it qualifies. Last throws if no enabled
        // camera renders the layer.
        Camera camera = UnityEngine.Object.FindObjectsOfType<Camera>().Where(c => c.enabled && (c.cullingMask & (1 << go.layer)) != 0)
            .OrderBy(c => c == Camera.main).ThenBy(c => c.depth).Last();
        return UICamera.TouchPoint(go, camera);
    }

    static string PathOf(Transform t)
    {
        // Builds a path from the root, such as "UI Root/Panel/Button".
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    static IEnumerable<Transform> Walk(Transform t)
    {
        // An inactive object hides its whole subtree, even children that are active themselves.
        if (!t.gameObject.activeInHierarchy)
            yield break;
        yield return t;
        foreach (Transform child in t)
            foreach (Transform d in Walk(child))
                yield return d;
    }

    static IEnumerable<Transform> ActiveObjects()
    {
        // Starts from every root transform, in the order FindObjectsOfType returns them.
        return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).SelectMany(Walk);
    }

    /// <summary>An object by its full path, or else the first active one whose path ends with the name given, or else the first button showing that text;
    /// "name#n" takes the n-th of the objects so named, in the order show lists them.</summary>
    static GameObject FindTarget(string name)
    {
        // "OK#2" gives the name "OK" with n = 2; a leading '#' or a suffix that is not a number
        // leaves the name whole.
        int mark = name.LastIndexOf('#'), n = 1;
        if (mark > 0 && int.TryParse(name.Substring(mark + 1), out int nth))
        {
            name = name.Substring(0, mark);
            n = nth;
        }
        var all = ActiveObjects().ToList();
        var named = all.Where(t => PathOf(t) == name).ToList();
        if (named.Count == 0)
            named = all.Where(t => ("/" + PathOf(t)).EndsWith("/" + name)).ToList();
        if (named.Count == 0)
            named = all.Where(t => t.GetComponent<UniTextBox>() != null && t.GetComponent<UniTextBox>().text == name).Select(ButtonOf).Where(t => t != null).ToList();
        // An n of 0, a negative n, or one past the count yields null.
        return n >= 1 && n <= named.Count ? named[n - 1].gameObject : null;
    }

    static Transform ButtonOf(Transform t)
    {
        // Climbs the parent chain and returns null past the root.
        return t == null || IsButton(t.gameObject) ? t : ButtonOf(t.parent);
    }

    static bool IsButton(GameObject go)
    {
        Collider collider = go.GetComponent<Collider>();
        // A button is an object with an enabled collider and at least one enabled script.
        return collider != null && collider.enabled && go.GetComponents<MonoBehaviour>().Any(b => b.enabled);
    }

    /// <summary>Prints the active labels, text boxes, sprites that show something (an item's icon...) and buttons, in hierarchy order.</summary>
    static void Show()
    {
        foreach (Transform t in ActiveObjects())
        {
            var label = t.GetComponent<UILabel>();
            if (label != null && label.enabled && !string.IsNullOrEmpty(label.text))
                Console.WriteLine("label  " + PathOf(t) + ": " + label.text);
            var box = t.GetComponent<UniTextBox>();
            if (box != null && box.enabled && !string.IsNullOrEmpty(box.text))
                Console.WriteLine("text   " + PathOf(t) + ": " + box.text.Replace("\n", " / "));
            var sprite = t.GetComponent<UISprite>();
            // Zero alpha or an empty sprite name means nothing is drawn, so the sprite is skipped.
            if (sprite != null && sprite.enabled && sprite.alpha > 0f && !string.IsNullOrEmpty(sprite.spriteName))
                Console.WriteLine("sprite " + PathOf(t) + ": " + sprite.spriteName);
            if (IsButton(t.gameObject))
                Console.WriteLine("button " + PathOf(t));
        }
    }
}
