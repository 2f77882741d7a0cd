/*
 * Keeps per-GIF caches keyed by a string hash: decoded frames as textures and as sprites, each
 * held in an inner dictionary keyed by frame number, plus one decoder per hash. Callers check with
 * an Exist method, fetch with a Get method (which returns null when the hash is absent) and store
 * with a Cache method. ClearData drops every entry for a hash from all three caches at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalnoVo
{
    public class RBGifGlobalController : GlobalSingletonBehaviour<RBGifGlobalController>
    {
        /// <summary>
        /// The outer key is the GIF hash and the inner key is the frame number, so one hash maps to
        /// every frame cached so far for that GIF.
        /// </summary>
        private Dictionary<string, Dictionary<int, Texture2D>> cachedTextures = new Dictionary<string, Dictionary<int, Texture2D>>();
        private Dictionary<string, Dictionary<int, Sprite>> cachedSprites = new Dictionary<string, Dictionary<int, Sprite>>();
        private Dictionary<string, RBGifDecoder> cachedDecoders = new Dictionary<string, RBGifDecoder>();

        public HashSet<int> GenerationsGifs = new HashSet<int>();

        /// <summary>
        /// Removes the id from all three caches, skipping any cache that does not hold it. Only the
        /// dictionary entries are dropped; the Texture2D and Sprite objects themselves are not
        /// destroyed here.
        /// </summary>
        public void ClearData(string id)
        {
            if (cachedTextures.ContainsKey(id))
            {
                cachedTextures.Remove(id);
            }

            if (cachedDecoders.ContainsKey(id))
            {
                cachedDecoders.Remove(id);
            }

            if(cachedSprites.ContainsKey(id))
            {
                cachedSprites.Remove(id);
            }
        }

        public void ClearData(List<string> ids)
        {
            for (int i = 0; i < ids.Count; i++)
            {
                ClearData(ids[i]);
            }
        }

        public bool ExistCachedGifTextures(string hash)
        {
            if (cachedTextures.ContainsKey(hash))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the live inner dictionary, not a copy, so changes the caller makes to it show up
        /// in the cache.
        /// </summary>
        public Dictionary<int,Texture2D> GetCachedGifTextures(string hash)
        {
            if (cachedTextures.ContainsKey(hash))
            {
                return cachedTextures[hash];
            }

            return null;
        }

        /// <summary>
        /// With overrideTexture the indexer inserts or replaces the frame. Without it,
        /// Dictionary.Add throws ArgumentException when that frame number is already cached for the
        /// hash, for example when frame 3 is cached twice.
        /// </summary>
        public void CacheGifTexture(Texture2D texture, string hash, int number, bool overrideTexture = false)
        {
            if (cachedTextures.ContainsKey(hash) && cachedTextures[hash] != null)
            {
                if (overrideTexture)
                {
                    cachedTextures[hash][number] = texture;
                }
                else
                {
                    cachedTextures[hash].Add(number, texture);
                }
                    
            }
            else
            {
                cachedTextures.Add(hash, new Dictionary<int, Texture2D>() { { number, texture } });
            }
        }

        public bool ExistCachedDecoder(string hash)
        {
            return cachedDecoders.ContainsKey(hash);
        }

        public RBGifDecoder GetCachedDecoder(string hash)
        {
            if (cachedDecoders.ContainsKey(hash))
            {
                return cachedDecoders[hash];
            }

            return null;
        }

        /// <summary>
        /// Unlike the texture and sprite caches, a repeated hash without overrideDecoder is ignored
        /// quietly and the first cached decoder stays in place.
        /// </summary>
        public void CacheDecoder(RBGifDecoder decoder, string hash, bool overrideDecoder = false)
        {
            if (cachedDecoders.ContainsKey(hash))
            {
                if (overrideDecoder)
                {
                    cachedDecoders[hash] = decoder;
                }

            }
            else
            {
                cachedDecoders.Add(hash, decoder);
            }
        }

        public bool ExistCachedGifSprites(string hash)
        {
            if (cachedSprites.ContainsKey(hash))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Like GetCachedGifTextures, this hands out the live inner dictionary.
        /// </summary>
        public Dictionary<int, Sprite> GetCachedGifSprites(string hash)
        {
            if (cachedSprites.ContainsKey(hash))
            {
                return cachedSprites[hash];
            }

            return null;
        }

        /// <summary>
        /// Follows the same rules as CacheGifTexture: with overrideSprite the frame is replaced,
        /// and otherwise a duplicate frame number throws.
        /// </summary>
        public void CacheGifSprites(Sprite sprite, string hash, int number, bool overrideSprite = false)
        {
            if (cachedSprites.ContainsKey(hash) && cachedSprites[hash] != null)
            {
                if(overrideSprite)
                {
                    cachedSprites[hash][number] = sprite;
                }
                else
                {
                    cachedSprites[hash].Add(number, sprite);
                }

            }
            else
            {
                cachedSprites.Add(hash, new Dictionary<int, Sprite> { { number, sprite } });
            }
        }
    }
}
