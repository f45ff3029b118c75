/*
 * Exercises Registry's typed set and get calls, and how a RegistryDefaults asset merges into it
 * under each DefaultsMode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RegistryTests
{
    [Fact]
    public void TypedValuesRoundTripAndFallBackToTheirDefaults()
    {
        var registry = new Registry(false);
        registry.SetInt("Book/Slot", 3);
        registry.SetBool("Book/Sound", true);
        registry.SetVector3("Camera/Offset", new Vector3(1f, -2.5f, 3f));
        registry.SetColor("Gui/Tint", new Color(0.25f, 0.5f, 0.75f, 1f));

        Assert.Equal(3, registry.GetInt("Book/Slot"));
        Assert.True(registry.GetBool("Book/Sound"));
        Assert.Equal(new Vector3(1f, -2.5f, 3f), registry.GetVector3("Camera/Offset"));
        Assert.Equal(0.5f, registry.GetColor("Gui/Tint").g, 3);
        Assert.Equal(7, registry.GetInt("Missing", 7));
        // Overwriting the int key with a string makes GetInt return its default, 9.
        registry.SetString("Book/Slot", "not a number");
        Assert.Equal(9, registry.GetInt("Book/Slot", 9));
    }

    [Fact]
    public void DefaultsHonourTheirDuplicatesMode()
    {
        var defaults = ScriptableObject.CreateInstance<RegistryDefaults>();
        defaults.entryList = new List<string> { defaults.EncodeInt("Book/Slot", 1), defaults.EncodeString("Book/MainScene", "BookMain") };
        var registry = new Registry(false);
        registry.SetInt("Book/Slot", 5);

        // IgnoreDuplicates keeps the 5 already set and only adds the missing MainScene;
        // OverwriteDuplicates then replaces it with the default 1.
        registry.SetDefaults(defaults, Registry.DefaultsMode.IgnoreDuplicates);
        Assert.Equal(5, registry.GetInt("Book/Slot"));
        Assert.Equal("BookMain", registry.GetString("Book/MainScene"));

        registry.SetDefaults(defaults, Registry.DefaultsMode.OverwriteDuplicates);
        Assert.Equal(1, registry.GetInt("Book/Slot"));

        // Both keys now exist, so NoDuplicates throws; xUnit's Throws needs exactly
        // System.Exception, not a subclass.
        Assert.Throws<Exception>(() => registry.SetDefaults(defaults, Registry.DefaultsMode.NoDuplicates));
    }
}
