/*
 * Base for spawn points, which register by id and name in static tables when constructed and are
 * updated as a group. The static Update runs UpdateLogic only on points that have UpdateMe set.
 * Spawn is left to subclasses, and Clear empties all three tables together.
 */
using System.Collections.Generic;

namespace DALVEVIK.StageElements
{
    public abstract class SpawnPoint
    {
        /// <summary>
        /// If true, Spawn point calls UpdateLogic()
        /// </summary>
        public bool UpdateMe;
        public int Id = -1;

        #region static class methods
        public static void Clear()
        {
            SpawnPoints.Clear();
            SpawnPointIdByName.Clear();
            Spawns.Clear();
        }

        public static SpawnPoint Get(int Id)
        {
            if (SpawnPoints.ContainsKey(Id))
            {
                return SpawnPoints[Id];
            }
            else
            {
                return null;
            }
        }

        public static int GetId(string name)
        {
            if (SpawnPointIdByName.ContainsKey(name))
            {
                return SpawnPointIdByName[name];
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated id or name, so rebuilding points with the same ids
        /// needs Clear first.
        /// </summary>
        public SpawnPoint(int id, string name)
        {
            // Set the ID, store the SpawnPoint
            Id = id;
            SpawnPoints.Add(Id, this);
            SpawnPointIdByName.Add(name, Id);
            Spawns.Add(this);
        }

        public virtual void UpdateLogic(float deltaTime)
        {
        }

        /// <summary>
        /// Walks the points in construction order and skips any whose UpdateMe is false.
        /// </summary>
        public static void Update(float deltaTime)
        {
            for (int i = 0; i < Spawns.Count; i++)
            {
                if (Spawns[i].UpdateMe)
                    Spawns[i].UpdateLogic(deltaTime);    
            }
        }
        #endregion

        public abstract void Spawn();

        private static List<SpawnPoint> Spawns = new List<SpawnPoint>(20);
        private static Dictionary<int, SpawnPoint> SpawnPoints = new Dictionary<int, SpawnPoint>(20);
        private static Dictionary<string, int> SpawnPointIdByName = new Dictionary<string, int>(20);
    }
}
