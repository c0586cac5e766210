// The host's part: sets what the device and the ad/sign-in services answer, builds the scene, then
// turns typed lines into frames, clicks, touches and contacts (the commands the README lists).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using AppodealAds.Unity.Api;
using EasyMobile;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        string strDataDir = null;
        bool bSignIn = false;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
                strDataDir = args[++i];
            else if (args[i] == "--signin" && i + 1 < args.Length)
                bSignIn = args[++i] == "on";
            else
            {
                Console.WriteLine("usage: example [--data DIR] [--signin on|off], then commands on standard input");
                return;
            }
        }
        Launch(strDataDir, bSignIn);

        string strLine;
        while ((strLine = Console.ReadLine()) != null)
        {
            List<string> words = Commands.Words(strLine);
            if (words.Count == 0)
                continue;
            Console.WriteLine("> " + strLine.Trim());
            if (words[0] == "quit")
                break;
            // Execute splits the raw line again instead of reusing `words`, so a line typed here
            // and a line passed to Execute directly behave the same.
            Commands.Execute(strLine);
        }
    }

    /// <summary>Data folder (null keeps the default), the ad rewards per placement as the ad dashboard sets
    /// them and the sign-in answer; then the scene, and one second for the Starts and the logo's shake.</summary>
    public static void Launch(string strDataDir, bool bSignIn = false)
    {
        // A null folder leaves the data path untouched, so the save is read from and written to
        // wherever Host puts it by default.
        if (strDataDir != null)
            Host.SetDataPath(strDataDir);
        Appodeal.SetReward("FreeGift", 1, "RewardChest");
        Appodeal.SetReward("DoubleCoins", 2, "DoubleCoins");
        Appodeal.SetReward("RerollReward", 1, "RerollReward");
        // The sign-in answer is set before Scene.Build and Host.Run, so it is already in place on
        // the first frame the scene runs; the `signin` command can change it later.
        GameServices.SignInAnswer = bSignIn;
        Scene.Build();
        Host.Run(1f);
        // bFirstRun is read only after Host.Run because GameSceneManager's Start, which loads the
        // save, runs during that second. The player is taken to be Humans' first child; with no
        // child the line prints "missing".
        Console.WriteLine("HOST: save " + (GameSceneManager.instance.bFirstRun ? "without select entries: first-run defaults written" : "read")
            + "; player " + (Scene.Humans.transform.childCount > 0 ? Scene.PathOf(Scene.Humans.transform.GetChild(0).gameObject) : "missing"));
    }
}

public static class Commands
{
    /// <summary>Runs one typed line, printing what it shows; then the frame's destroys and one more frame,
    /// so its effects show. A wrong command or path prints one ERROR line and changes nothing.</summary>
    public static void Execute(string strLine)
    {
        // Splitting the same way as the input loop means a blank line, a comment-only line or
        // "quit" is a no-op here as well.
        List<string> words = Words(strLine);
        if (words.Count == 0 || words[0] == "quit")
            return;
        try
        {
            // Run returns false for `show` and for an unknown command. Neither processes destroys
            // nor steps a frame, so looking at the scene never advances it.
            if (!Run(words))
                return;
        }
        catch (Exception e)
        {
            // ArgumentException and FormatException come from bad input, such as a missing
            // argument, an unparsable number or an unknown key name in Enum.Parse, so only their
            // message is printed. Any other exception also gets its type and first stack frame
            // through Describe.
            Error(words[0] + ": " + (e is ArgumentException || e is FormatException ? e.Message : Describe(e)));
            return;
        }
        // Destroys queued by the command, such as the temporary projectile in Hit, are applied
        // before the extra frame, so that frame no longer sees the destroyed objects.
        Host.ProcessDestroys();
        Host.Step();
    }

    // True when a frame should follow.
    static bool Run(List<string> words)
    {
        // A missing argument throws ArgumentException, which Execute turns into a single ERROR
        // line. For example, "wait" with no seconds stops at Arg(1) before Host.Run is ever
        // called.
        string Arg(int i) => i < words.Count ? words[i] : throw new ArgumentException("missing argument " + i + " (see the README)");
        switch (words[0])
        {
            // Every word after the third is joined with single spaces into one argument. So "click
            // X T.M a  b" and `click X T.M "a b"` both pass "a b", and runs of spaces outside
            // quotes collapse to one.
            case "click": Click(Object(Arg(1)), Arg(2), words.Count > 3 ? string.Join(" ", words.Skip(3)) : null); break;
            case "wait": Host.Run(Float(Arg(1))); break;
            case "show": Show(words.Count > 1 ? words[1] : null); return false;
            case "hit": Hit(Object(Arg(1)), Arg(2), Float(Arg(3))); break;
            case "touch":
                // In `touch A B`, B must have a Collider on itself or on any child, including
                // inactive children. A does not need a collider, but if it has one on its root it
                // must be enabled.
                GameObject other = Object(Arg(2));
                Collider collider = other.GetComponent<Collider>() ?? other.GetComponentInChildren<Collider>(true)
                    ?? throw new ArgumentException("no Collider on " + Arg(2));
                Collider own = Object(Arg(1)).GetComponent<Collider>();
                // As in physics, a collider that is off or on an inactive object touches nothing.
                if (!collider.enabled || !collider.gameObject.activeInHierarchy || (own != null && !own.enabled))
                    throw new ArgumentException("no contact: a collider of " + Arg(1) + " or " + Arg(2) + " is off");
                // A's scripts receive B's collider, which mirrors a physics contact where A is the
                // object entered.
                Trigger(Object(Arg(1)), collider);
                break;
            // SendMessage calls the named method on every script of the object, with no argument.
            case "event": Object(Arg(1)).SendMessage(Arg(2)); break;
            case "drag": Drag(Float(Arg(1)), Float(Arg(2))); break;
            // A tap is a Began frame and then an Ended frame at the same point. SetTouches()
            // follows, so the extra frame from Execute runs with no finger down.
            case "tap":
                Finger(TouchPhase.Began, Float(Arg(1)), Float(Arg(2)));
                Host.Step();
                Finger(TouchPhase.Ended, Float(Arg(1)), Float(Arg(2)));
                Host.Step();
                Host.SetTouches();
                break;
            case "key":
                // Key names are parsed case-insensitively, so "space" and "Space" both work. The
                // key stays down for ARG seconds of frames and is released before Execute's extra
                // frame.
                KeyCode key = Enum.Parse<KeyCode>(Arg(1), true);
                Host.SetKey(key, true);
                Host.Run(Float(Arg(2)));
                Host.SetKey(key, false);
                break;
            case "focus": Host.SetFocus(OnOff(Arg(1))); break;
            case "net": Host.SetReachability(OnOff(Arg(1))); break;
            // "skip" makes the viewer skip ads and "finish" makes them watch to the end. Any other
            // word throws before ViewerSkips changes.
            case "ad": Appodeal.ViewerSkips = Arg(1) == "skip" || (Arg(1) == "finish" ? false : throw new ArgumentException("ad finish|skip")); break;
            case "signin": GameServices.SignInAnswer = OnOff(Arg(1)); break;
            default:
                // An unknown command returns false, so no frame follows and nothing else happens.
                Error("unknown command '" + words[0] + "' (click wait show hit touch event drag tap key focus net ad signin quit)");
                return false;
        }
        return true;
    }

    // They grant what only a completed purchase grants (the purchase-completed handler calls them): no button may.
    static readonly string[] arstrPaidOnly = { "InAppPurchase.MockRemoveAdsPurchase", "InAppPurchase.RemoveAdsPurchase",
        "InAppPurchase.UnlimitedPowerUpsPurchase" };

    /// <summary>The component (by type name) on the object, on an ancestor, else anywhere in the scene, as a
    /// button's OnClick may target any object; "GameObject" is the object itself. The method must be public, as
    /// a button's; a Toggle on the object follows a bool ARG (or flips when none is given).</summary>
    static void Click(GameObject go, string strTarget, string strArg)
    {
        // Splitting at the last dot gives the type and method, e.g. "UIManager.OnPlay" gives type
        // "UIManager" and method "OnPlay". No dot, or a leading dot, is rejected here. A trailing
        // dot leaves an empty method name that no method matches.
        int iDot = strTarget.LastIndexOf('.');
        if (iDot <= 0)
            throw new ArgumentException("expected Component.Method, got '" + strTarget + "'");
        if (arstrPaidOnly.Contains(strTarget))
            throw new ArgumentException(strTarget + " grants a paid purchase: buy it in the shop");
        string strType = strTarget.Substring(0, iDot), strMethod = strTarget.Substring(iDot + 1);
        // "GameObject" targets the clicked object itself, which is how `GameObject.SetActive
        // false` closes a popup.
        object target = strType == "GameObject" ? go : null;
        // The search climbs from the object through its parents and takes the first component
        // whose short type name matches, so the nearest ancestor wins.
        for (Transform t = go.transform; target == null && t != null; t = t.parent)
            target = t.gameObject.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == strType);
        // As a last resort the whole scene is searched. Active objects are sorted first, and the
        // sort is stable, so otherwise scene order decides which component is picked.
        target ??= Host.SceneObjects().OrderBy(o => o.activeInHierarchy ? 0 : 1)
            .SelectMany(o => o.GetComponents<Component>()).FirstOrDefault(c => c.GetType().Name == strType)
            ?? throw new ArgumentException("no " + strType + " on " + Scene.PathOf(go) + ", above it or in the scene");
        // A hidden object is only noted; the click still goes ahead.
        if (!go.activeInHierarchy && strType != "GameObject")
            Console.WriteLine("NOTE: " + Scene.PathOf(go) + " is hidden: a player could not click it");

        // Public methods with that name are collected from the runtime type down through each base
        // type. DeclaredOnly keeps each method from being listed twice, and the most derived
        // methods come first.
        List<MethodInfo> methods = new List<MethodInfo>();
        for (Type type = target.GetType(); type != null; type = type.BaseType)
            methods.AddRange(type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == strMethod));
        Toggle toggle = go.GetComponent<Toggle>();
        bool BoolFirst(MethodInfo m) => m.GetParameters().Length > 0 && m.GetParameters()[0].ParameterType == typeof(bool);
        int Required(MethodInfo m) => m.GetParameters().Count(p => !p.HasDefaultValue);
        // The first choice is a method whose count of required parameters is exactly 1 when an
        // argument was typed, or when a Toggle sits on the object and the method takes a bool
        // first; otherwise exactly 0. The fallback accepts at most one required parameter, plus at
        // least one parameter of any kind when an argument was typed. For example,
        // `GameObject.SetActive false` picks SetActive(bool).
        MethodInfo method = methods.FirstOrDefault(m => Required(m) == (strArg != null || (toggle != null && BoolFirst(m)) ? 1 : 0))
            ?? methods.FirstOrDefault(m => m.GetParameters().Length >= (strArg != null ? 1 : 0) && Required(m) <= 1)
            ?? throw new ArgumentException("no public method " + strTarget + (strArg != null ? " taking an argument" : " without arguments"));

        ParameterInfo[] parameters = method.GetParameters();
        // Optional parameters keep their defaults and everything else starts as null; only the
        // first parameter is ever filled from the command.
        object[] values = parameters.Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray();
        if (parameters.Length > 0 && (strArg != null || Required(method) > 0))
        {
            // With no argument, a Toggle on the object and a bool-first method, the argument
            // becomes the flipped state, e.g. isOn true gives "False", as a real toggle click
            // would.
            if (strArg == null && toggle != null && BoolFirst(method))
                strArg = (!toggle.isOn).ToString();
            // A method whose first parameter is required but which got no argument and has no
            // Toggle to read stops here with an ERROR.
            values[0] = Convert(strArg ?? throw new ArgumentException(strTarget + " needs an argument"), parameters[0].ParameterType);
            // The Toggle is set to the bool being passed before the call, so the UI shows the same
            // state the method receives.
            if (toggle != null && values[0] is bool bOn)
                toggle.isOn = bOn;
        }
        try
        {
            method.Invoke(method.IsStatic ? null : target, values);
        }
        catch (TargetInvocationException e)
        {
            // An exception thrown inside the called method is reported but does not abort the
            // command, so Execute still steps a frame.
            Error(strTarget + " threw " + Describe(e.InnerException));
        }
    }

    static object Convert(string strArg, Type type)
    {
        // Bools accept on/off and 1/0 as well as anything bool.Parse takes, such as "True" or
        // "false"; "on" gives true.
        if (type == typeof(bool))
            return strArg == "on" || strArg == "1" || (strArg == "off" || strArg == "0" ? false : bool.Parse(strArg));
        // A GameObject parameter is read as a scene path and found with Scene.Find.
        if (type == typeof(GameObject))
            return Object(strArg);
        // Other types convert with the invariant culture, so "1.5" becomes 1.5 whatever the
        // machine's locale.
        return System.Convert.ChangeType(strArg, type, CultureInfo.InvariantCulture);
    }

    /// <summary>A projectile with that tag, a trigger collider and the matching damage script touches the object.</summary>
    static void Hit(GameObject target, string strTag, float fDamage)
    {
        // The tag chooses which damage script the projectile carries; any other tag throws before
        // anything is created.
        Type type = strTag == "Bullet" ? typeof(Projectile) : strTag == "PiercingBullet" ? typeof(PiercingProjectile)
            : strTag == "BulletSpecial" ? typeof(GrenadeExplosion) : throw new ArgumentException("hit PATH Bullet|PiercingBullet|BulletSpecial DAMAGE");
        GameObject projectile = new GameObject("Projectile_" + strTag);
        projectile.tag = strTag;
        // The projectile is placed on the target's position with a trigger BoxCollider, so scripts
        // that check the collider's tag or position see a plausible contact.
        projectile.transform.position = target.transform.position;
        BoxCollider collider = projectile.AddComponent<BoxCollider>();
        collider.isTrigger = true;
        // The damage goes into the script's fDamage field through Scene.Set; if the type has no
        // such field, only a SCENE warning is printed.
        Scene.Set(projectile.AddComponent(type), "fDamage", fDamage);
        try
        {
            // The finally block destroys the projectile even when Trigger throws for an inactive
            // target, so a failed hit leaves nothing behind.
            Trigger(target, collider);
        }
        finally
        {
            UnityEngine.Object.Destroy(projectile);
        }
    }

    /// <summary>OnTriggerEnter(collider) to each script of an active object, as a physics contact would.</summary>
    static void Trigger(GameObject target, Collider collider)
    {
        // An inactive target throws, so no OnTriggerEnter runs on it, just as physics sends
        // nothing to an inactive object.
        if (!target.activeInHierarchy)
            throw new ArgumentException(Scene.PathOf(target) + " is inactive: nothing touches it");
        foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
        {
            MethodInfo method = null;
            // Each script's type and then its base types are searched for OnTriggerEnter(Collider)
            // at any access level. The first match, the most derived one, is the only one called.
            for (Type type = behaviour.GetType(); method == null && type != null; type = type.BaseType)
                method = type.GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly, null, new[] { typeof(Collider) }, null);
            try
            {
                // Scripts without the method are skipped.
                method?.Invoke(behaviour, new object[] { collider });
            }
            catch (TargetInvocationException e)
            {
                // A throwing script is reported and the loop moves on, so every other script on
                // the object still gets the contact.
                Error(behaviour.GetType().Name + ".OnTriggerEnter threw " + Describe(e.InnerException));
            }
        }
    }

    // Began at X0, five Moved frames toward X1, Ended at X1, then no finger.
    static void Drag(float fX0, float fX1)
    {
        // The whole drag is horizontal at half the screen height.
        Finger(TouchPhase.Began, fX0, Screen.height / 2f);
        Host.Step();
        for (int i = 1; i <= 5; i++)
        {
            // Each Moved frame advances a fifth of the distance. For example, X0=100 and X1=600
            // give positions 200, 300, 400, 500 and 600, each with deltaPosition.x 100, so the
            // last Moved frame already sits at X1.
            Finger(TouchPhase.Moved, fX0 + (fX1 - fX0) * i / 5f, Screen.height / 2f, (fX1 - fX0) / 5f);
            Host.Step();
        }
        Finger(TouchPhase.Ended, fX1, Screen.height / 2f);
        Host.Step();
        // SetTouches() with no touch is called after the Ended frame, so Execute's extra frame
        // runs with no finger down.
        Host.SetTouches();
    }

    static void Finger(TouchPhase phase, float fX, float fY, float fDeltaX = 0f)
    {
        // Each call sets a single touch with fingerId 0, replacing the previous frame's touch.
        Host.SetTouches(new Touch { position = new Vector2(fX, fY), deltaPosition = new Vector2(fDeltaX, 0f), phase = phase, fingerId = 0 });
    }

    /// <summary>The active objects under PATH (all roots by default), indented by depth, with their texts,
    /// toggles, animator state, material values, particle trigger colliders and (for instantiated objects)
    /// position; then the last frame's GUI labels.</summary>
    static void Show(string strPath)
    {
        StringBuilder sb = new StringBuilder();
        // A bad path throws in Object and prints one ERROR line; no path lists every root.
        GameObject go = strPath == null ? null : Object(strPath);
        if (go == null)
            foreach (GameObject root in Host.SceneObjects().Where(o => o.transform.parent == null))
                Show(root, 0, sb);
        else if (!go.activeInHierarchy)
            sb.AppendLine(Scene.PathOf(go) + " (inactive)");
        else
            Show(go, 0, sb);
        // GUI labels are printed after the tree.
        foreach (string strLabel in GUI.Labels)
            sb.AppendLine("GUI: " + strLabel);
        Console.Write(sb.ToString());
    }

    static void Show(GameObject go, int iDepth, StringBuilder sb)
    {
        // Returning on activeSelf skips the object's whole subtree, so the listing shows only what
        // is active in the hierarchy.
        if (!go.activeSelf)
            return;
        sb.Append(' ', iDepth * 2).Append(go.name);
        // Only names ending in "(Clone)" get a position, printed with at most one decimal, e.g.
        // (4, 0, 12.5) prints "@(4, 0, 12.5)".
        if (go.name.EndsWith("(Clone)"))
            sb.Append(FormattableString.Invariant($" @({go.transform.position.x:0.#}, {go.transform.position.y:0.#}, {go.transform.position.z:0.#})"));
        Text text = go.GetComponent<Text>();
        if (text != null)
        {
            string str = (text.text ?? "").Replace("\n", " / ");
            // Line breaks show as " / ". Text longer than 90 characters is cut to 87 characters
            // plus "...", so the printed text is never longer than 90.
            sb.Append(": \"").Append(str.Length > 90 ? str.Substring(0, 87) + "..." : str).Append('"');
        }
        Toggle toggle = go.GetComponent<Toggle>();
        if (toggle != null)
            sb.Append(toggle.isOn ? " [on]" : " [off]");
        Animator animator = go.GetComponent<Animator>();
        if (animator != null)
        {
            List<string> state = new List<string>();
            if (animator.LastTrigger != null) state.Add("trigger " + animator.LastTrigger);
            if (animator.LastState != null) state.Add("state " + animator.LastState);
            // Only bools that are true are listed, by name, after the last trigger and state.
            state.AddRange(animator.Bools.Where(kv => kv.Value).Select(kv => kv.Key));
            if (state.Count > 0)
                sb.Append(" (").Append(string.Join(", ", state)).Append(')');
        }
        // The shared material's float values are listed only when it has any.
        Material material = go.GetComponent<Renderer>()?.sharedMaterial;
        if (material != null && material.FloatValues().Any())
            sb.Append(" {").Append(string.Join(", ", material.FloatValues())).Append('}');
        ParticleSystem particles = go.GetComponent<ParticleSystem>();
        // Trigger colliders are read by index until GetCollider returns null, printing each
        // collider object's path.
        for (int i = 0; particles != null && particles.trigger.GetCollider(i) != null; i++)
            sb.Append(" [trigger: ").Append(Scene.PathOf(particles.trigger.GetCollider(i).gameObject)).Append(']');
        sb.AppendLine();
        for (int i = 0; i < go.transform.childCount; i++)
            Show(go.transform.GetChild(i).gameObject, iDepth + 1, sb);
    }

    /// <summary>Words of a line; "double quotes" keep spaces; '#' at a word's start begins a comment.</summary>
    public static List<string> Words(string strLine)
    {
        List<string> words = new List<string>();
        StringBuilder word = null;
        bool bQuoted = false;
        foreach (char c in strLine ?? "")
        {
            // A quote toggles quoting and starts a word even when nothing follows, so `""` yields
            // an empty word. Quote marks are never kept, and a quote inside a word joins, e.g.
            // `ab"c d"` becomes `abc d`.
            if (c == '"')
            {
                bQuoted = !bQuoted;
                word ??= new StringBuilder();
            }
            else if (!bQuoted && char.IsWhiteSpace(c))
            {
                if (word != null)
                    words.Add(word.ToString());
                word = null;
            }
            else if (!bQuoted && c == '#' && word == null)
                break;
            else
                (word ??= new StringBuilder()).Append(c);
        }
        // A word still open at the end of the line is kept, including the rest of an unclosed
        // quote.
        if (word != null)
            words.Add(word.ToString());
        return words;
    }

    /// <summary>
    /// Every path argument goes through Object, so a bad path throws ArgumentException and prints
    /// one ERROR line.
    /// </summary>
    static GameObject Object(string strPath) => Scene.Find(strPath) ?? throw new ArgumentException("no object at '" + strPath + "'");

    /// <summary>
    /// The invariant culture means a decimal point is always '.', e.g. "0.5".
    /// </summary>
    static float Float(string str) => float.Parse(str, CultureInfo.InvariantCulture);

    static bool OnOff(string str) => str == "on" || (str == "off" ? false : throw new ArgumentException("expected on|off, got '" + str + "'"));

    static string Describe(Exception e)
    {
        // Only the first stack line, the frame that threw, is kept; with no stack trace the
        // location is left off.
        string strWhere = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim() ?? "";
        return e.GetType().Name + ": " + e.Message + (strWhere.Length > 0 ? " (" + strWhere + ")" : "");
    }

    static void Error(string strWhat) => Host.Log("ERROR: " + strWhat);
}
