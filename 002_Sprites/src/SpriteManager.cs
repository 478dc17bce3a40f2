/*
 * Keeps the process-wide set of loaded sprites, reachable by name or SID, and advances them all on
 * each update. An AutoResetEvent serves as the lock: each method waits up to a timeout, works on
 * the list and name map, then sets the event again. On a timeout the work is skipped, so an add is
 * dropped, a lookup returns null and an update misses that frame. Names are unique keys; SIDs are
 * found by a linear scan.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace Sprites
{
    public class SpriteManager
    {
        /// <summary>
        /// Created lazily on first access through Instance.
        /// </summary>
        private static SpriteManager instance = null;
        private List<Sprite> Sprites { get; set; }
        public static SpriteManager Instance
        {
            get {
                if (instance == null)
                {
                    instance = new SpriteManager();
                }
                return instance;
             }
        }

        private Dictionary<string, Sprite> SpritesByName = new Dictionary<string,Sprite>();

        /// <summary>
        /// Starts signalled so the first wait succeeds; it is not reentrant, so a second wait from
        /// inside a guarded section blocks until its timeout.
        /// </summary>
        private AutoResetEvent SpritesMutex = new AutoResetEvent(true);


        private SpriteManager()
        {
            Sprites = new List<Sprite>();
        }

        /// <summary>
        /// Static entry point forwarding to the single instance.
        /// </summary>
        public static void Update(float deltaTime)
        {
            Instance.UpdateMe(deltaTime);
        }

        protected void UpdateMe(float deltaTime)
        {
            if (SpritesMutex.WaitOne(100))
            {
                foreach (Sprite sp in Sprites)
                {
                    sp.Update(deltaTime);
                }
                SpritesMutex.Set();
            }
        }

        public void AddSprite(Sprite sprite)
        {
            if (SpritesMutex.WaitOne(100))
            {
                // A sprite whose Name is already registered is ignored, even when it is a
                // different object.
                if (!SpritesByName.ContainsKey(sprite.Name))
                {
                    Sprites.Add(sprite);
                    SpritesByName.Add(sprite.Name, sprite);
                }
                SpritesMutex.Set();
            }
        }

        public void RemoveSprite(Sprite sprite)
        {
            if (SpritesMutex.WaitOne(100))
            {
                // Removal is keyed on the name, so the list and the map stay in step: the sprite
                // registered under the name is the one removed.
                if (SpritesByName.ContainsKey(sprite.Name))
                {
                    Sprites.Remove(SpritesByName[sprite.Name]);
                    SpritesByName.Remove(sprite.Name);
                }
                SpritesMutex.Set();
            }
        }

        /// <summary>
        /// The lookup takes and releases the lock before RemoveSprite takes it again, so the two
        /// waits are sequential, not nested.
        /// </summary>
        public void RemoveSprite(int sid)
        {
            Sprite sp = GetSprite(sid);
            if (sp != null)
                RemoveSprite(sp);
        }

        public void RemoveSprite(string name)
        {
            Sprite sp = GetSprite(name);
            if (sp != null)
                RemoveSprite(sp);
        }

        public Sprite GetSprite(int sid)
        {
            if (SpritesMutex.WaitOne(100))
            {
                foreach (Sprite sp in Sprites)
                {
                    // Null entries are skipped, and the first match wins if two sprites share a
                    // SID.
                    if (sp != null && sp.SID == sid)
                    {
                        SpritesMutex.Set();
                        return sp;
                    }
                }
                SpritesMutex.Set();
            }
            return null;
        }

        public Sprite GetSprite(string name)
        {
            if (SpritesMutex.WaitOne(100))
            {
                if (SpritesByName.ContainsKey(name))
                {
                    // Looked up before the release; returns null on a missing name or a lock
                    // timeout.
                    Sprite sprite = SpritesByName[name];
                    SpritesMutex.Set();
                    return sprite;
                }
                SpritesMutex.Set();
            }
            return null;
        }

        /// <summary>
        /// Returns a new list copied under the lock, so callers can iterate it while other code
        /// adds or removes sprites; it is empty if the lock times out.
        /// </summary>
        public List<Sprite> GetSprites()
        {
            List<Sprite> sprites = new List<Sprite>(Sprites.Count);
            if (SpritesMutex.WaitOne(100))
            {
                sprites.AddRange(Sprites);
                SpritesMutex.Set();
            }
            return sprites;
        }

        public void Clear()
        {
            // Waits longer than the other methods before giving up.
            if (SpritesMutex.WaitOne(500))
            {
                Sprites.Clear();
                SpritesByName.Clear();
                SpritesMutex.Set();
            }
        }

        public void SaveAllToFolder(string folder)
        {
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            // Appends a slash so the sprite name can be concatenated directly into a file
            // path.
            if (!folder.EndsWith("/"))
                folder += "/";
            foreach (Sprite sp in GetSprites())
            {
                // Each sprite is written to "<folder>/<Name>.compsprite", the pattern the folder
                // loaders scan for.
                sp.SaveToCompressedFile(folder + sp.Name + ".compsprite");
            }
        }
    }
}
