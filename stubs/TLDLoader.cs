/*
 * Stand-in for the game's mod loader (namespace TLDLoader), written from the mod's own calls: the
 * base class a mod derives from and the loader's asset helpers. AssetsRoot is the stand-in's own
 * setting for the folder the loader keeps mod assets in.
 */
using System.IO;
using UnityEngine;

namespace TLDLoader {
    public abstract class Mod {
        public abstract string ID { get; }
        public abstract string Name { get; }
        public abstract string Author { get; }
        public abstract string Version { get; }
        public virtual bool UseAssetsFolder => false;
        public virtual bool LoadInMenu => false;
        public virtual bool LoadInDB => false;
        public virtual void dbLoad() { }
    }

    public static class ModLoader {
        public static string AssetsRoot = "assets";

        // The folder named after the mod's ID under the assets root, made when missing.
        public static string GetModAssetsFolder(Mod mod) => Directory.CreateDirectory(Path.Combine(AssetsRoot, mod.ID)).FullName;
    }

    public static class LoadAssets {
        // Reads the file from the mod's assets folder; the texture is named after the file.
        public static Texture LoadTexture(Mod mod, string fileName, bool unused) {
            File.ReadAllBytes(Path.Combine(ModLoader.GetModAssetsFolder(mod), fileName));
            return new Texture { name = fileName };
        }
    }
}
