// The host's part: sets what the device and the ad/sign-in services answer, builds the scene, then
// turns typed lines into frames, clicks, touches and contacts (commands in the README / design.md).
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
                Console.WriteLine("usage: example [--data DIR] [--signin on|off]   (then commands on standard input)");
                return;
            }
        }

        Launch(strDataDir, bSignIn);

        string strLine;
        while ((strLine = Console.ReadLine()) != null)
        {
            if (Commands.Words(strLine).Count == 0)
                continue;
            Console.WriteLine("> " + strLine.Trim());
            if (Commands.Words(strLine)[0] == "quit")
                break;
            Commands.Execute(strLine);
        }
    }

    /// <summary>Data folder (null keeps the default), ad rewards per placement as the ad dashboard sets
    /// them, the sign-in answer; then the scene, and one second for the Starts and the logo's shake.</summary>
    public static void Launch(string strDataDir, bool bSignIn = false)
    {
        if (strDataDir != null)
            Host.SetDataPath(strDataDir);
        Appodeal.SetReward("FreeGift", 1, "RewardChest");
        Appodeal.SetReward("DoubleCoins", 2, "DoubleCoins");
        Appodeal.SetReward("RerollReward", 1, "RerollReward");
        GameServices.SignInAnswer = bSignIn;

        Scene.Build();
        Host.Run(1f);
    }
}

public static class Commands
{
    /// <summary>Runs one typed line and prints what it shows; then the frame ends (destroys) and one more
    /// frame runs so its effects show. Errors print one line and change nothing.</summary>
    public static void Execute(string strLine)
    {
        List<string> words = Words(strLine);
        if (words.Count == 0 || words[0] == "quit")
            return;
        try
        {
            if (!Run(words))
                return;
        }
        catch (Exception e)
        {
            Error(words[0] + ": " + Describe(e));
            return;
        }
        Host.ProcessDestroys();
        Host.Step();
    }

    // True when a frame should follow.
    static bool Run(List<string> words)
    {
        string strArg(int i) => i < words.Count ? words[i] : throw new ArgumentException("missing argument " + i);
        switch (words[0])
        {
            case "click":
                return Click(Object(strArg(1)), strArg(2), words.Count > 3 ? string.Join(" ", words.Skip(3)) : null);
            case "wait":
                Host.Run(Float(strArg(1)));
                return true;
            case "show":
                Show(words.Count > 1 ? words[1] : null);
                return false;
            case "hit":
                Hit(Object(strArg(1)), strArg(2), Float(strArg(3)));
                return true;
            case "touch":
            {
                GameObject target = Object(strArg(1));
                GameObject other = Object(strArg(2));
                Collider collider = other.GetComponent<Collider>() ?? other.GetComponentInChildren<Collider>(true);
                if (collider == null)
                    throw new ArgumentException("no Collider on " + strArg(2));
                return Trigger(target, collider);
            }
            case "event":
                Object(strArg(1)).SendMessage(strArg(2));
                return true;
            case "drag":
                Drag(Float(strArg(1)), Float(strArg(2)));
                return true;
            case "tap":
                Finger(TouchPhase.Began, Float(strArg(1)), Float(strArg(2)));
                Host.Step();
                Finger(TouchPhase.Ended, Float(strArg(1)), Float(strArg(2)));
                Host.Step();
                Host.SetTouches();
                return true;
            case "key":
            {
                KeyCode key = Enum.Parse<KeyCode>(strArg(1), true);
                Host.SetKey(key, true);
                Host.Run(Float(strArg(2)));
                Host.SetKey(key, false);
                return true;
            }
            case "focus":
                Host.SetFocus(OnOff(strArg(1)));
                return true;
            case "net":
                Host.SetReachability(OnOff(strArg(1)));
                return true;
            case "ad":
                Appodeal.ViewerSkips = strArg(1) == "skip" ? true : strArg(1) == "finish" ? false : throw new ArgumentException("ad finish|skip");
                return true;
            case "signin":
                GameServices.SignInAnswer = OnOff(strArg(1));
                return true;
            default:
                Error("unknown command '" + words[0] + "' (click wait show hit touch event drag tap key focus net ad signin quit)");
                return false;
        }
    }

    // ---- click ----

    /// <summary>The component (by type name) on the object, on an ancestor, else anywhere in the scene;
    /// "GameObject" is the object itself. The method may be private; a Toggle on the object follows a bool ARG
    /// (or flips when none is given).</summary>
    static bool Click(GameObject go, string strTarget, string strArg)
    {
        int iDot = strTarget.LastIndexOf('.');
        if (iDot <= 0)
            throw new ArgumentException("expected Component.Method, got '" + strTarget + "'");
        string strType = strTarget.Substring(0, iDot), strMethod = strTarget.Substring(iDot + 1);

        object target = null;
        if (strType == "GameObject")
            target = go;
        for (Transform t = go.transform; target == null && t != null; t = t.parent)
            target = t.gameObject.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == strType);
        // Like a button's OnClick, which may target any object: else the scene's one (active first).
        target ??= Host.SceneObjects().OrderBy(o => o.activeInHierarchy ? 0 : 1)
            .SelectMany(o => o.GetComponents<Component>()).FirstOrDefault(c => c.GetType().Name == strType);
        if (target == null)
            throw new ArgumentException("no " + strType + " on " + Scene.PathOf(go) + ", above it or in the scene");
        if (!go.activeInHierarchy)
            Console.WriteLine("NOTE: " + Scene.PathOf(go) + " is hidden: a player could not click it");

        List<MethodInfo> methods = new List<MethodInfo>();
        for (Type type = target.GetType(); type != null; type = type.BaseType)
            methods.AddRange(type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == strMethod));
        Toggle toggle = go.GetComponent<Toggle>();
        MethodInfo method = methods.FirstOrDefault(m => Required(m) == (strArg != null || (toggle != null && IsBoolFirst(m)) ? 1 : 0))
            ?? methods.FirstOrDefault(m => m.GetParameters().Length >= (strArg != null ? 1 : 0) && Required(m) <= 1);
        if (method == null)
            throw new ArgumentException("no method " + strType + "." + strMethod + (strArg != null ? " taking an argument" : " without arguments"));

        ParameterInfo[] parameters = method.GetParameters();
        object[] values = parameters.Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray();
        if (parameters.Length > 0 && (strArg != null || Required(method) > 0))
        {
            if (strArg == null && toggle != null && IsBoolFirst(method))
                strArg = (!toggle.isOn).ToString();
            values[0] = Arg(strArg ?? throw new ArgumentException(strTarget + " needs an argument"), parameters[0].ParameterType);
            if (toggle != null && values[0] is bool bOn)
                toggle.isOn = bOn;
        }
        try
        {
            method.Invoke(method.IsStatic ? null : target, values);
        }
        catch (TargetInvocationException e)
        {
            Error(strTarget + " threw " + Describe(e.InnerException));
        }
        return true;
    }

    static int Required(MethodInfo m) { return m.GetParameters().Count(p => !p.HasDefaultValue); }

    static bool IsBoolFirst(MethodInfo m) { return m.GetParameters().Length > 0 && m.GetParameters()[0].ParameterType == typeof(bool); }

    static object Arg(string strArg, Type type)
    {
        if (type == typeof(string))
            return strArg;
        if (type == typeof(bool))
            return strArg == "on" || strArg == "1" || bool.Parse(strArg == "off" || strArg == "0" ? "false" : strArg);
        if (type.IsEnum)
            return Enum.Parse(type, strArg, true);
        if (type == typeof(GameObject))
            return Object(strArg);
        if (typeof(Component).IsAssignableFrom(type))
            return Object(strArg).GetComponent(type) ?? throw new ArgumentException("no " + type.Name + " on " + strArg);
        return System.Convert.ChangeType(strArg, type, CultureInfo.InvariantCulture);
    }

    // ---- contacts ----

    /// <summary>A projectile with that tag, a trigger collider and the matching damage script touches the object.</summary>
    static void Hit(GameObject target, string strTag, float fDamage)
    {
        GameObject projectile = new GameObject("Projectile_" + strTag);
        projectile.tag = strTag;
        projectile.transform.position = target.transform.position;
        BoxCollider collider = projectile.AddComponent<BoxCollider>();
        collider.isTrigger = true;
        switch (strTag)
        {
            case "Bullet": projectile.AddComponent<Projectile>().fDamage = fDamage; break;
            case "PiercingBullet": projectile.AddComponent<PiercingProjectile>().fDamage = fDamage; break;
            case "BulletSpecial": projectile.AddComponent<GrenadeExplosion>().fDamage = fDamage; break;
            default:
                UnityEngine.Object.DestroyImmediate(projectile);
                throw new ArgumentException("hit PATH Bullet|PiercingBullet|BulletSpecial DAMAGE");
        }
        Trigger(target, collider);
        UnityEngine.Object.Destroy(projectile);
    }

    /// <summary>OnTriggerEnter(collider) to each script of an active object, as a physics contact would.</summary>
    static bool Trigger(GameObject target, Collider collider)
    {
        if (!target.activeInHierarchy)
            throw new ArgumentException(Scene.PathOf(target) + " is inactive: nothing touches it");
        foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
        {
            MethodInfo method = null;
            for (Type type = behaviour.GetType(); method == null && type != null; type = type.BaseType)
                method = type.GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, new[] { typeof(Collider) }, null);
            if (method == null || behaviour == null)
                continue;
            try
            {
                method.Invoke(behaviour, new object[] { collider });
            }
            catch (TargetInvocationException e)
            {
                Error(behaviour.GetType().Name + ".OnTriggerEnter threw " + Describe(e.InnerException));
            }
        }
        return true;
    }

    // ---- fingers ----

    static void Drag(float fX0, float fX1)
    {
        const int iMoves = 5;
        Finger(TouchPhase.Began, fX0, Screen.height / 2f);
        Host.Step();
        for (int i = 1; i <= iMoves; i++)
        {
            Finger(TouchPhase.Moved, fX0 + (fX1 - fX0) * i / iMoves, Screen.height / 2f, (fX1 - fX0) / iMoves);
            Host.Step();
        }
        Finger(TouchPhase.Ended, fX1, Screen.height / 2f);
        Host.Step();
        Host.SetTouches();
    }

    static void Finger(TouchPhase phase, float fX, float fY, float fDeltaX = 0f)
    {
        Host.SetTouches(new Touch { position = new Vector2(fX, fY), deltaPosition = new Vector2(fDeltaX, 0f), phase = phase, fingerId = 0 });
    }

    // ---- show ----

    /// <summary>The active objects under PATH (all roots by default), indented by depth, with their texts,
    /// toggles and animator state; then the GUI labels of the last frame.</summary>
    static void Show(string strPath)
    {
        StringBuilder sb = new StringBuilder();
        if (strPath == null)
        {
            foreach (GameObject go in Host.SceneObjects().Where(go => go.transform.parent == null))
                Show(go, 0, sb);
        }
        else
        {
            GameObject go = Object(strPath);
            if (!go.activeInHierarchy)
                sb.AppendLine(Scene.PathOf(go) + " (inactive)");
            else
                Show(go, 0, sb);
        }
        foreach (string strLabel in GUI.Labels)
            sb.AppendLine("GUI: " + strLabel);
        Console.Write(sb.ToString());
    }

    static void Show(GameObject go, int iDepth, StringBuilder sb)
    {
        if (!go.activeSelf)
            return;
        sb.Append(' ', iDepth * 2).Append(go.name);
        if (go.name.EndsWith("(Clone)"))
        {
            Vector3 v = go.transform.position;
            sb.Append(FormattableString.Invariant($" @({v.x:0.#}, {v.y:0.#}, {v.z:0.#})"));
        }
        Text text = go.GetComponent<Text>();
        if (text != null)
            sb.Append(": \"").Append(Shorten(text.text)).Append('"');
        Toggle toggle = go.GetComponent<Toggle>();
        if (toggle != null)
            sb.Append(toggle.isOn ? " [on]" : " [off]");
        Animator animator = go.GetComponent<Animator>();
        if (animator != null)
        {
            List<string> state = new List<string>();
            if (animator.LastTrigger != null) state.Add("trigger " + animator.LastTrigger);
            if (animator.LastState != null) state.Add("state " + animator.LastState);
            state.AddRange(animator.Bools.Where(kv => kv.Value).Select(kv => kv.Key));
            if (state.Count > 0)
                sb.Append(" (").Append(string.Join(", ", state)).Append(')');
        }
        sb.AppendLine();
        for (int i = 0; i < go.transform.childCount; i++)
            Show(go.transform.GetChild(i).gameObject, iDepth + 1, sb);
    }

    static string Shorten(string str)
    {
        str = (str ?? "").Replace("\n", " / ");
        return str.Length > 90 ? str.Substring(0, 87) + "..." : str;
    }

    // ---- words ----

    /// <summary>Words of a line; "double quotes" keep spaces, '#' at a word's start begins a comment.</summary>
    public static List<string> Words(string strLine)
    {
        List<string> words = new List<string>();
        StringBuilder word = null;
        bool bQuoted = false;
        foreach (char c in strLine ?? "")
        {
            if (c == '"') { bQuoted = !bQuoted; word ??= new StringBuilder(); continue; }
            if (!bQuoted && char.IsWhiteSpace(c))
            {
                if (word != null) words.Add(word.ToString());
                word = null;
                continue;
            }
            if (!bQuoted && c == '#' && word == null)
                break;
            (word ??= new StringBuilder()).Append(c);
        }
        if (word != null) words.Add(word.ToString());
        return words;
    }

    static GameObject Object(string strPath)
    {
        return Scene.Find(strPath) ?? throw new ArgumentException("no object at '" + strPath + "'");
    }

    static float Float(string str) { return float.Parse(str, CultureInfo.InvariantCulture); }

    static bool OnOff(string str) { return str == "on" ? true : str == "off" ? false : throw new ArgumentException("expected on|off, got '" + str + "'"); }

    static string Describe(Exception e)
    {
        string strWhere = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim() ?? "";
        return e.GetType().Name + ": " + e.Message + (strWhere.Length > 0 ? " (" + strWhere + ")" : "");
    }

    static void Error(string strWhat) { Console.WriteLine("ERROR: " + strWhat); }
}
