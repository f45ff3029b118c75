using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class CombatTests
{
    readonly ITestOutputHelper output;

    public CombatTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    // Starts the Rockstarn combat from the cheats page of a development build.
    static void StartCombatFromCheats()
    {
        Debug.isDebugBuild = true;
        Play.Boot();
        Play.Click("CheatsButton", 2f);
        GameObject launch = UnityEngine.Object.FindObjectsOfType<UniTextBox>()
            .First(t => t.text.Contains("A1") && t.gameObject.activeInHierarchy).transform.parent.gameObject;
        Assert.True(UICamera.Click(launch));
    }

    static string Field(object o, string name)
    {
        if (o == null) return "null";
        var f = o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        return f == null ? "?" : "" + f.GetValue(o);
    }

    static string Dump()
    {
        var enemy = UnityEngine.Object.FindObjectOfType<LWEnemy>();
        var player = UnityEngine.Object.FindObjectOfType<LWPlayer>();
        if (enemy != null)
            return "enemy " + string.Join(",", enemy.animation.Cast<AnimationState>().Select(s => s.name + ":" + s.length + "/" + s.clip.events.Length + (s.enabled ? "*" : ""))) + " health " + enemy.GetHealth().Value + " player " + player.GetHealth().Value;
        var logo = UnityEngine.Object.FindObjectOfType<LoadingLogo>();
        var screen = LoadingScreen.Instance();
        var ring = screen == null ? null : screen.GetComponentInChildren<RingFilled>();
        return "goal " + Field(logo, "goalAngle") + " cur " + Field(logo, "currentAngle") + " orient " + DeviceOrientationManager.Instance.orientation + " logo " + Field(logo, "state") + " loading " + Field(logo, "isLoadingLevel") + " target " + Field(screen, "targetCompletion") + " fill " + (ring == null ? -1 : ring.fill) + " enabled " + (screen != null && screen.enabled);
    }

    [Fact]
    public void Scratch()
    {
        StartCombatFromCheats();
        for (int k = 0; k < 900 && Engine.LoadedLevel != "LW_Rockstarn_Arena"; k++) Engine.Step(1f / 30f);
        for (int i = 0; i < 150; i++)
        {
            Engine.Run(1f);
            var sel = Play.Find("WeaponsSelector");
            if (sel != null && sel.GetComponent<CombatGuiActionSelector>().Selectable)
            {
                output.WriteLine("clicking selector " + UICamera.Click(sel));
                Engine.Run(0.5f);
                bool attacked = false;
                foreach (var name in new[] { "TechniqueButton1", "TechniqueButton2", "TechniqueButton3" })
                {
                    var b = Play.Find(name);
                    if (b != null && b.GetComponent<Collider>().enabled && b.GetComponent<LWTechniqueButton>().buttonEnabled && UICamera.Click(b) && UnityEngine.Object.FindObjectOfType<LWPlayer>().GetCurrentState().GetType().Name == "Attack")
                    {
                        output.WriteLine("attack with " + name);
                        attacked = true;
                        break;
                    }
                }
                if (!attacked)
                    output.WriteLine("closing the wheel " + UICamera.Click(UnityEngine.Object.FindObjectOfType<LWPlayer>().gameObject));
            }
            var player = UnityEngine.Object.FindObjectOfType<LWPlayer>();
            output.WriteLine(i + " " + Engine.LoadedLevel + " ex " + Engine.Exceptions.Count + " player " + (player == null ? "-" : player.GetHealth().Value + " " + player.GetCurrentState().GetType().Name)
                + " enemies " + string.Join(",", UnityEngine.Object.FindObjectsOfType<LWEnemy>().Select(e => e.GetHealth().Value + " " + e.GetCurrentState().GetType().Name)));
            if (Engine.Exceptions.Count > 0)
                break;
        }
        foreach (Exception e in Engine.Exceptions.Take(3))
            output.WriteLine(string.Join("\n", e.ToString().Split('\n').Where(l => !l.Contains("Newtonsoft") && !l.Contains("System.Reflection")).Take(25)));
    }
}
