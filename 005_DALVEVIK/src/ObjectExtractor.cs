using System;
using System.Collections.Generic;
using System.Linq;
using DeRail_2D;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Physics;
using Microsoft.Xna.Framework;
using Tilesets;

namespace DALVEVIK
{
    /// <summary>
    /// This Class takes a Map and looks through every one of it's
    /// layers and extracts all the layers whose tileset isn't a regular Tileset.
    /// </summary>
    public class ObjectExtractor
    {
        /// <summary>
        /// This function is for pulling out all the WorldObjects in a map.
        /// </summary>
        /// <param name="map">A reference to the Tilemap who's layers we want to extract.</param>
        /// <param name="tilesets">A reference to a list of all Tilesets.</param>
        /// <param name="WOT">A reference to all of our world object tilesets.</param>
        /// <returns>A colletion of all the World Object Tileset Layers.</returns>
        public static List<WOTileLayer> ExtractObjects(ref Tilemap map, ref List<Tileset> tilesets, ref List<WOTileset> WOT, ref int totalLoadAmount, ref int loadingProgress, ref string loadingStatus)
        {
            // World Object Tilelayer List
            List<WOTileLayer> objectLayers = new List<WOTileLayer>();
            // If there is no map
            if (map == null)
            {
                return objectLayers;
            }
            // Main Try and Catch
            try
            {
                // Reset before any layer is converted so world object numbering starts fresh for
                // each map.
                WorldObject.WOCount = 0;
                List<TileLayer> convertedLayers = new List<TileLayer>();
                // Each map layer counts one unit of load progress, advanced at the end of each
                // pass below.
                totalLoadAmount += map.NumLayers;

                // My Wall Code is TERRIBLE!!!
                bool found;
                foreach (TileLayer layer in map.TileLayers)
                {
                    found = false;
                    // A layer whose tileset name matches no regular tileset is treated as a world
                    // object layer.
                    foreach (Tileset tileset in tilesets)
                        if (tileset.Name.Equals(layer.TilesetName))
                        {
                            found = true;
                            break;
                        }
                    if(!found)
                    {
                        WOTileLayer objectLayer = new WOTileLayer(DeRailGame.Instance, layer);
                        objectLayer.AddToObjectManager(GameState.Current.ObjectManager, WOT, ref totalLoadAmount, ref loadingProgress, ref loadingStatus);
                        objectLayers.Add(objectLayer);
                        convertedLayers.Add(layer);
                    }
                    loadingProgress++;
                }
                // Removed after the loop, because removing from TileLayers while enumerating it
                // would throw.
                foreach (TileLayer layer in convertedLayers)
                    map.TileLayers.Remove(layer);
                convertedLayers.Clear();

            }
            // Catch if there is an error.
            catch (Exception e)
            {
                // A failure while converting layers is reported; layers already converted stay in
                // the result and wall trimming still runs.
                Console.WriteLine("Problem extracting world objects: " + e.Message);
            }

            // Only world objects that still collide on all four sides are candidates for inner
            // edge trimming.
            List<DeRailObject> solidObjects = GameState.Current.ObjectManager.Objects.Where(o => o is WorldObject && o.collisionTypes.Contains(CollisionTypes.Bottom) && o.collisionTypes.Contains(CollisionTypes.Top) && o.collisionTypes.Contains(CollisionTypes.Right) && o.collisionTypes.Contains(CollisionTypes.Left)).ToList();
            totalLoadAmount += solidObjects.Count;
            foreach (DeRailObject current in solidObjects)
            {
                // Neighbours are objects on the same row within one width, or the same column
                // within one height; with 32-wide tiles, X 64 and 96 on one row are neighbours.
                List<DeRailObject> neighbours = solidObjects.Where(w => Math.Abs(w.Position.X - current.Position.X) <= w.BoundingRectangle.Width && w.Position.Y == current.Position.Y || Math.Abs(w.Position.Y - current.Position.Y) <= w.BoundingRectangle.Height && w.Position.X == current.Position.X).ToList();
                totalLoadAmount += neighbours.Count;
                for(int i = 0; i < neighbours.Count; i++)
                {
                    loadingProgress++;
                    if (neighbours[i] != current && neighbours[i] is WorldObject)
                    {
                        // X is compared first, so a neighbour offset on both axes only clears a
                        // horizontal side.
                        if (neighbours[i].Position.X > current.Position.X)
                        {
                            current.collisionTypes.Remove(CollisionTypes.Right);
                        }
                        else if (neighbours[i].Position.X < current.Position.X)
                        {
                            current.collisionTypes.Remove(CollisionTypes.Left);
                        }
                        else if (neighbours[i].Position.Y > current.Position.Y)
                        {
                            current.collisionTypes.Remove(CollisionTypes.Bottom);
                        }
                        else if (neighbours[i].Position.Y < current.Position.Y)
                        {
                            current.collisionTypes.Remove(CollisionTypes.Top);
                        }
                    }
                }
                neighbours.Clear();
                neighbours = null;
                loadingProgress++;
            }
            solidObjects.Clear();
            solidObjects = null;
            return objectLayers;
    }

        /// <summary>
        /// This function is for creating all of the world objects.
        /// </summary>
        /// <param name="WOT">A reference to all of the World Object Tilesets.</param>
        /// <param name="WOTLs">A reference to all of the World Object Tilelayers.</param>
        public static void SpawnObjects(ref List <WOTileset> WOT, ref List<WOTileLayer> WOTLs, ref int totalLoadAmount, ref int loadingProgress, ref string loadingStatus)
        {
            // If there is nothing, return.
            if (WOTLs == null)
                return;
            // Main Try and Catch
            try
            {
                // Loop for each Tilelayer we have.
                foreach (WOTileLayer layer in WOTLs)
                {
                    // Add the tilelayer's objects to the object manager.
                    layer.AddToObjectManager(GameState.Current.ObjectManager, WOT, ref totalLoadAmount, ref loadingProgress, ref loadingStatus);
                }
            }
            // Catch if there is an error.
            catch (Exception e)
            {
                Console.WriteLine("Problem spawning world objects: " + e.Message);
            }
        }
    }
}
