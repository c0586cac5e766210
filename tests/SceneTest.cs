// Shared by the tests: each test launches the example's scene in a fresh data folder, as the program does,
// and drives it with the example's own commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest : IDisposable
{
    // The game and the stand-ins keep their state in statics, as a Unity player does for one launch;
    // their first values are put back before each launch, so one test's run cannot leak into the next.
    static readonly List<(FieldInfo, object)> s_statics = new List<(FieldInfo, object)>();

    static SceneTest()
    {
        foreach (Assembly assembly in new[] { typeof(UIManager).Assembly, typeof(Host).Assembly })
            foreach (Type type in assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsLiteral || field.IsInitOnly)
                        continue;
                    object value = field.GetValue(null);
                    // Collections made at start stay the same objects; values, delegates and unset references go back.
                    if (value == null || field.FieldType.IsValueType || value is string || value is Delegate)
                        s_statics.Add((field, value));
                }
    }

    protected readonly string strDataDir = Path.Combine(Path.GetTempPath(), "zombies-test-" + Guid.NewGuid().ToString("N"));

    protected SceneTest()
    {
        Launch();
    }

    /// <summary>Starts the game as `dotnet run --project example -- --data DIR` does; again with the same
    /// folder it is the next launch on the same device.</summary>
    protected void Launch(bool bSignIn = false)
    {
        Host.Clear();
        foreach ((FieldInfo field, object value) in s_statics)
            field.SetValue(null, value);
        Host.LogLines.Clear();
        Program.Launch(strDataDir, bSignIn);
    }

    /// <summary>Typed lines of the example host, one command each.</summary>
    protected static void Do(params string[] lines)
    {
        foreach (string strLine in lines)
            Commands.Execute(strLine);
    }

    /// <summary>Remove Ads bought in the shop: the test pays (the stand-in's test-only call) and the game's own
    /// purchase-completed handler grants it.</summary>
    protected static void BuyRemoveAds()
    {
        EasyMobile.InAppPurchasing.CompletePurchaseForTest("Remove Ads");
        Do("click UI/Home/ShopButton UIManager.GoToShopScreen", "wait 1", "click UI/Shop/ItemArea/ScrollView/Items/[0] ItemShop_Item.InitiatePurchase",
            "click UI/Notifications/PurchaseSuccess GameObject.SetActive false", "click UI/Shop/BackButton UIManager.LeaveShopScreen");
    }

    protected static string Log => string.Join("\n", Host.LogLines);

    protected static GameObject Find(string strPath) => Scene.Find(strPath) ?? throw new ArgumentException("no object at " + strPath);

    protected static string TextOf(string strPath) => Find(strPath).GetComponent<Text>().text;

    protected static bool Shown(string strPath) => Find(strPath).activeInHierarchy;

    protected static void NoErrors() => Assert.DoesNotContain(Host.LogLines, s => s.StartsWith("ERROR") || s.StartsWith("WARNING"));

    public void Dispose()
    {
        Host.Clear();
        try { Directory.Delete(strDataDir, true); } catch (IOException) { }
    }
}
