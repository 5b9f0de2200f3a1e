/*
 * Loads PNG icons embedded in the mod assembly into Unity sprites on first use and caches them by
 * file name, ignoring case. A failed load is cached as null, so a missing or undecodable icon is
 * logged once and never retried.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace AchievementHelper.UI;

internal static class IconLoader
{
    private static readonly Dictionary<string, Sprite?> Cache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// ImageConversion.LoadImage is resolved by name at runtime. If it is not found, this stays
    /// null and every icon load fails with a decode warning.
    /// </summary>
    private static readonly MethodInfo? LoadImageMethod =
        AccessTools.Method("UnityEngine.ImageConversion:LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });

    public static Sprite? UndefeatedSprite => GetSprite("crossed-swords.png");
    public static Sprite? TrophySprite => GetSprite("trophy-cup.png");

    private static Sprite? GetSprite(string fileName)
    {
        if (Cache.TryGetValue(fileName, out Sprite? cached))
            return cached;

        Sprite? sprite = LoadEmbeddedSprite(fileName);
        Cache[fileName] = sprite;
        return sprite;
    }

    private static Sprite? LoadEmbeddedSprite(string fileName)
    {
        try
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string? resourceName = null;
            foreach (string name in assembly.GetManifestResourceNames())
            {
                // Takes the first resource whose name ends with the file name, because manifest
                // resource names carry a namespace and folder prefix.
                if (name.EndsWith(fileName, StringComparison.OrdinalIgnoreCase))
                {
                    resourceName = name;
                    break;
                }
            }

            if (resourceName == null)
            {
                Plugin.Log.LogWarning($"Embedded icon resource not found: {fileName}");
                return null;
            }

            using Stream? stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
                return null;

            byte[] data = new byte[stream.Length];
            int offset = 0;
            // Read may return fewer bytes than requested, so the loop continues until the buffer
            // is full or the stream ends.
            while (offset < data.Length)
            {
                int read = stream.Read(data, offset, data.Length - offset);
                if (read <= 0)
                    break;
                offset += read;
            }

            // The 2x2 size is only a starting point. A successful LoadImage replaces the texture's
            // size and contents with those of the PNG.
            Texture2D texture = new(2, 2, TextureFormat.RGBA32, true);
            bool loaded = LoadImageMethod != null &&
                          LoadImageMethod.Invoke(null, new object[] { texture, data }) is bool ok && ok;
            if (!loaded)
            {
                UnityEngine.Object.Destroy(texture);
                Plugin.Log.LogWarning($"Failed to decode PNG icon: {fileName}");
                return null;
            }

            texture.filterMode = FilterMode.Trilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.mipMapBias = -0.35f;
            texture.anisoLevel = 4;
            // makeNoLongerReadable frees the CPU-side copy after upload. The sprite covers the
            // whole texture, pivots at its center and uses 100 pixels per unit.
            texture.Apply(updateMipmaps: true, makeNoLongerReadable: true);
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
        }
        catch (Exception ex)
        {
            Plugin.Log.LogWarning($"Error loading embedded icon {fileName}: {ex.Message}");
            return null;
        }
    }
}
