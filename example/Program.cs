// Does the loader's part and no more: BepInEx creates the plug-in on a GameObject, which runs its
// Awake (settings bound, patches applied); destroying it runs OnDestroy, which unpatches.
using System;
using AchievementHelper;
using HarmonyLib;
using UnityEngine;

var manager = new GameObject("BepInEx_Manager");
manager.AddComponent<Plugin>();

foreach (var method in Harmony.GetAllPatchedMethods())
    Console.WriteLine($"patched: {method.DeclaringType}.{method.Name}");

UnityEngine.Object.Destroy(manager);
Console.WriteLine($"still patched after OnDestroy: {System.Linq.Enumerable.Count(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Count > 0)}");
