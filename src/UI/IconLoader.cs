/*
 * Loads sprites from PNG files embedded in the assembly as manifest resources, picking the
 * resource by a case-insensitive file-name suffix. The PNG bytes are decoded into a mipmapped
 * texture that becomes a centered sprite. Results are cached per file name, ignoring case. A
 * missing resource, a decode failure or an exception is logged and yields null, and that null is
 * cached too, so a failing icon is not retried.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace AchievementHelper.UI;

/// <summary>
/// Loads PNG icon sprites embedded as manifest resources. Sprites are cached per
/// file name for cheap reuse.
/// </summary>
internal static class IconLoader
{
    private static readonly Dictionary<string, Sprite> Cache = new(System.StringComparer.OrdinalIgnoreCase);

    /// <summary>Crossed swords icon.</summary>
    public static Sprite UndefeatedSprite => GetSprite("crossed-swords.png");

    /// <summary>Trophy cup icon.</summary>
    public static Sprite TrophySprite => GetSprite("trophy-cup.png");

    private static Sprite GetSprite(string fileName)
    {
        if (Cache.TryGetValue(fileName, out var cached)) return cached;
        var created = LoadEmbeddedSprite(fileName);
        // Stores null results as well, so later lookups return the cached null without scanning
        // the resources again.
        Cache[fileName] = created;
        return created;
    }

    private static Sprite LoadEmbeddedSprite(string fileName)
    {
        try
        {
            var assembly = Assembly.GetExecutingAssembly();
            string resourceName = null;
            foreach (var name in assembly.GetManifestResourceNames())
            {
                // Matches any resource name ending in the file name, such as a namespace-prefixed
                // name ending in "crossed-swords.png". The first match in enumeration order wins.
                if (name.EndsWith(fileName, System.StringComparison.OrdinalIgnoreCase))
                {
                    resourceName = name;
                    break;
                }
            }

            if (resourceName == null)
            {
                Plugin.Log.LogWarning("Embedded icon resource not found: " + fileName);
                return null;
            }

            using var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null) return null;

            byte[] bytes = new byte[stream.Length];
            int read = 0;
            // Stream.Read may return fewer bytes than requested, so the loop keeps reading until
            // the buffer is full or the stream ends.
            while (read < bytes.Length)
            {
                int n = stream.Read(bytes, read, bytes.Length - read);
                if (n <= 0) break;
                read += n;
            }

            // The 2×2 size is only a starting size, because LoadImage replaces the texture's size
            // and contents with the decoded PNG.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain: true);
            // LoadImageMethod is null if the method is not found at runtime, and `is true` also
            // rejects a non-bool result. In either case the icon fails the same way as an
            // undecodable PNG.
            bool loaded = LoadImageMethod != null && LoadImageMethod.Invoke(null, new object[] { texture, bytes }) is true;
            if (!loaded)
            {
                Object.Destroy(texture);
                Plugin.Log.LogWarning("Failed to decode PNG icon: " + fileName);
                return null;
            }

            // Trilinear filtering plus mipmaps gives smooth downscaling at small pixel
            // sizes without jagged edges. Negative mip bias keeps the outline crisper
            // while shrinking cleanly.
            texture.filterMode = FilterMode.Trilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.mipMapBias = -0.35f;
            texture.anisoLevel = 4;
            // makeNoLongerReadable drops the CPU-side pixel copy after upload, so the texture
            // cannot be read back afterwards.
            texture.Apply(updateMipmaps: true, makeNoLongerReadable: true);
            return Sprite.Create(
                texture,
                new Rect(0, 0, texture.width, texture.height),
                new Vector2(0.5f, 0.5f),
                pixelsPerUnit: 100f
            );
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning("Error loading embedded icon " + fileName + ": " + ex.Message);
            return null;
        }
    }

    // ImageConversion.LoadImage(Texture2D, byte[]) is accessed via reflection instead of a
    // direct call.
    private static readonly MethodInfo LoadImageMethod = AccessTools.Method(
        "UnityEngine.ImageConversion:LoadImage",
        new[] { typeof(Texture2D), typeof(byte[]) }
    );
}
