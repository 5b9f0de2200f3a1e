/*
 * Maps each BiomeTier value to a readable label and to the game's Heightmap.Biome value, as
 * extension methods. Both switches list the same nine tiers, and any other value falls to
 * "Uncategorized" or Heightmap.Biome.None, so a new tier needs a case in both methods.
 */
using AchievementHelper.Services;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace AchievementHelper.Services
{
    public static class BiomeTierExtensions
    {
        public static string GetDisplayName(this BiomeTier tier)
        {
            switch (tier)
            {
                case BiomeTier.Meadows: return "Meadows";
                // Labels put a space where the enum name joins words, so BlackForest becomes
                // "Black Forest".
                case BiomeTier.BlackForest: return "Black Forest";
                case BiomeTier.Ocean: return "Ocean";
                case BiomeTier.Swamp: return "Swamp";
                case BiomeTier.Mountain: return "Mountain";
                case BiomeTier.Plains: return "Plains";
                case BiomeTier.Mistlands: return "Mistlands";
                case BiomeTier.Ashlands: return "Ashlands";
                case BiomeTier.DeepNorth: return "Deep North";
                default: return "Uncategorized";
            }
        }

        public static Heightmap.Biome ToGameBiome(this BiomeTier tier)
        {
            switch (tier)
            {
                case BiomeTier.Meadows: return Heightmap.Biome.Meadows;
                case BiomeTier.BlackForest: return Heightmap.Biome.BlackForest;
                case BiomeTier.Ocean: return Heightmap.Biome.Ocean;
                case BiomeTier.Swamp: return Heightmap.Biome.Swamp;
                case BiomeTier.Mountain: return Heightmap.Biome.Mountain;
                case BiomeTier.Plains: return Heightmap.Biome.Plains;
                case BiomeTier.Mistlands: return Heightmap.Biome.Mistlands;
                // The game enum spells this member AshLands, with a capital L.
                case BiomeTier.Ashlands: return Heightmap.Biome.AshLands;
                case BiomeTier.DeepNorth: return Heightmap.Biome.DeepNorth;
                // Unmapped tiers yield None instead of throwing.
                default: return Heightmap.Biome.None;
            }
        }
    }
}
