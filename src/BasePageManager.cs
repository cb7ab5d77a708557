using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BasePageManager : MonoBehaviour
{
    [Serializable]
    public class Asset
    {
        public string path;
        public AssetType type;
        public AssetPath folder;
        public bool cache;
        public bool readable;
        /// <summary>
        /// 0 gives Clamp wrapping; any other value gives Repeat.
        /// </summary>
        public int warpMode;
        /// <summary>
        /// The pivot and mesh type are used only when a sprite is built from a StreamingAssets
        /// texture.
        /// </summary>
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public SpriteMeshType meshType;
    }

    public enum AssetType { Texture2D, Sprite, Sprites }

    public enum AssetPath { StreamingAssets, Resources }

    // data handed from one page to the next
    public static Dictionary<string, object> sharedData = new Dictionary<string, object>();

    public Asset[] preLoadTextures;

    // kept across pages
    protected static Dictionary<string, Texture2D> cachedTexture2D = new Dictionary<string, Texture2D>();
    protected static Dictionary<string, Sprite> cachedSprite = new Dictionary<string, Sprite>();
    // kept while this page lives
    protected Dictionary<string, Texture2D> loadedTexture2D = new Dictionary<string, Texture2D>();
    protected Dictionary<string, Sprite> loadedSprite = new Dictionary<string, Sprite>();

    public bool isPreLoaded { get; private set; }

    protected IEnumerator PreLoad()
    {
        if (preLoadTextures != null)
        {
            foreach (var asset in preLoadTextures)
                yield return LoadAsset(asset, loadedTexture2D, loadedSprite);
        }
        PreLoadComplete();
    }

    protected virtual void PreLoadComplete()
    {
        isPreLoaded = true;
    }

    // loads one asset into the shared caches (asset.cache) or into the given dictionaries (sprites unused for a Texture2D)
    public static IEnumerator LoadAsset(Asset asset, Dictionary<string, Texture2D> textures, Dictionary<string, Sprite> sprites)
    {
        if (asset == null || string.IsNullOrEmpty(asset.path)) yield break;
        var texs = asset.cache ? cachedTexture2D : textures;
        var sprs = asset.cache ? cachedSprite : sprites;
        string key = asset.path;
        // A Sprite asset is looked up in the sprite map, and Texture2D and Sprites assets in the
        // texture map, so a path already loaded is not read again.
        if (asset.type == AssetType.Sprite ? sprs.ContainsKey(key) : texs.ContainsKey(key)) yield break;

        if (asset.folder == AssetPath.Resources)
        {
            if (asset.type == AssetType.Sprites)
            {
                Sprite[] all = Resources.LoadAll<Sprite>(key);
                // Sprites of a sheet are stored as path/name: path "UI/icons" with sprite "star"
                // becomes "UI/icons/star". The texture of the first sprite is stored under the
                // bare path.
                foreach (var s in all) sprs[key + "/" + s.name] = s;
                if (all.Length > 0) texs[key] = all[0].texture;
                else Debug.Log("Asset not found: " + key);
                yield break;
            }
            // Sprite assets load as Sprite; every other type in this branch loads as Texture2D.
            ResourceRequest rr = asset.type == AssetType.Sprite ? Resources.LoadAsync<Sprite>(key) : Resources.LoadAsync<Texture2D>(key);
            yield return rr;
            if (rr.asset == null) Debug.Log("Asset not found: " + key);
            else if (asset.type == AssetType.Sprite) sprs[key] = rr.asset as Sprite;
            else texs[key] = rr.asset as Texture2D;
            yield break;
        }

        // StreamingAssets assets are read with WWW from the base path with the key appended.
        WWW www = new WWW(ResManager.streamingAssetPath + key);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            // A non-readable texture keeps no CPU copy of its pixels; a readable one allows pixel
            // access.
            Texture2D tex = asset.readable ? www.texture : www.textureNonReadable;
            tex.wrapMode = asset.warpMode == 0 ? TextureWrapMode.Clamp : TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Bilinear;
            texs[key] = tex;
            // Sprite and Sprites types both get one sprite covering the whole texture at 100
            // pixels per unit, stored under the same key as the texture.
            if (asset.type != AssetType.Texture2D)
                sprs[key] = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), asset.pivot, 100, 0, asset.meshType);
        }
        else
        {
            Debug.Log(www.error);
        }
        www.Dispose();
    }
}
