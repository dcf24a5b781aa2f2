/*
 * Stand-in for the game's mod loader: the Mod base class that a mod overrides, and the bundle
 * loading it offers. A mod whose UseAssetsFolder is true keeps its bundles in Assets/<mod ID>/
 * beside its assembly.
 */
using System.IO;
using UnityEngine;

namespace TLDLoader
{
    public abstract class Mod
    {
        public abstract string ID { get; }
        public abstract string Name { get; }
        public abstract string Author { get; }
        public abstract string Version { get; }

        public virtual bool UseAssetsFolder => false;
        public virtual bool LoadInDB => false;

        public virtual void dbLoad() { }
    }

    public static class LoadAssets
    {
        public static AssetBundle LoadBundle(Mod mod, string bundleName)
        {
            string path = Path.Combine(Path.GetDirectoryName(mod.GetType().Assembly.Location), "Assets", mod.ID, bundleName);
            if (!File.Exists(path))
                throw new FileNotFoundException($"No asset bundle {bundleName} for mod {mod.ID}", path);
            return new AssetBundle(path);
        }
    }
}
