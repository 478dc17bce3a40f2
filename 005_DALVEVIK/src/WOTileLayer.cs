/*
 * Holds a layer of world-object tiles, each a position and an ID, often copied from a tileset
 * layer. AddToObjectManager turns those tiles into game objects. For each tile it finds the
 * matching WOSerializable in the named WOTileset and copies that data into a WorldObject. It also
 * caches enemy settings, then dispatches on the object type: it registers blocks, moves the cat,
 * creates spawn points or power-ups, or adds animated decorations. The loading counters are passed
 * by ref so a loading screen can track progress across layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using DeRail_2D;

namespace DALVEVIK
{
    public class WOTileLayer : GameComponent
    {
        /// <summary>
        /// Only the DeRailGame constructor sets this; the other two leave it null.
        /// </summary>
        public DeRailGame Game { get; set; }
        public List<WOTile> Objects = new List<WOTile>();
        public Vector2 Grid = new Vector2(16, 16);
        public string Tilesetname = "WorldObjects";

        public WOTileLayer(DeRailGame game) : base(game) { Game = game; }
        public WOTileLayer(Microsoft.Xna.Framework.Game game, string Tilesetname, Vector2 Grid) : base(game) { this.Tilesetname = Tilesetname; this.Grid = Grid; }
        public WOTileLayer(Microsoft.Xna.Framework.Game game, Tilesets.TileLayer TileLayer)
            : base(game)
        {
            this.Tilesetname = TileLayer.TilesetName;
            this.Grid = TileLayer.Grid;
            foreach (Tilesets.Tile tile in TileLayer.Tiles)
                this.Objects.Add(new WOTile(tile.Position, tile.TileID));
        }

        public void AddToObjectManager(DeRail_2D.Components.Objects.ObjectManager objectManager, List<WOTileset> TileSets, ref int totalLoadAmount, ref int loadingProgress, ref string loadingStatus)
        {
            WOTileset TileSet = null;
            // Keeps the last tileset whose name matches. With no match, the method returns before
            // touching the loading counters.
            foreach (WOTileset woTs in TileSets)
                if (woTs.Name.Equals(this.Tilesetname))
                    TileSet = woTs;
            if (TileSet == null)
                return;

            // The total grows by the tile count up front, and loadingProgress grows once per tile
            // below, matched or not, so both advance by Objects.Count.
            totalLoadAmount += Objects.Count;

            foreach (WOTile tile in Objects)
            {
                WOSerializable wos = null;
                // Takes the last entry whose ID contains the tile's ID; tiles with no match are
                // skipped silently.
                foreach (WOSerializable ws in TileSet.Objects)
                    if (ws.ID.Contains(tile.ID))
                        wos = ws;

                if (wos != null)
                {
                    WorldObject obj;
                    // A SpriteID of -1 selects the sprite-less constructor.
                    if (wos.SpriteID == -1)
                        obj = new WorldObject(tile.Position);
                    else
                        obj = new WorldObject(Sprites.SpriteManager.Instance.GetSprite(wos.SpriteID), wos.Animation, tile.Position);

                    obj.BoundingRectangle = wos.BoundingRectangle;
                    // GetRange gives the object its own copy of the collision list, while the
                    // physics list is assigned as the same instance.
                    obj.collisionTypes = wos.Collisions.GetRange(0, wos.Collisions.Count);
                    obj.physicsTypes = wos.Physics;
                    obj.woType = wos.ObjectType;
                    // Only the first Value entry is kept, or 0 when the list is empty.
                    obj.Value = wos.Value.Count > 0 ? wos.Value[0] : 0;
                    obj.ObjID = wos.ObjID;
                    obj.SpriteID = wos.SpriteID;

                    // Parses each settings string once and caches it; a null parse result is not
                    // cached, so a later tile tries again.
                    if (wos.Settings != "" && !Settings.EnemySettings.Contains(wos.Settings))
                    {
                        Settings.EnemySettings enemySettings = (Settings.EnemySettings)DeRail_2D.Utils.Settings.ObjectAnalyzer.FillObjectWithSettings(typeof(Settings.EnemySettings), wos.Settings);
                        if (enemySettings != null)
                            Settings.EnemySettings.Add(wos.Settings, enemySettings);
                    }

                    // The WorldObject supplies the position and bounds, and a type-specific object
                    // is built and registered from them.
                    if (obj.woType == WOType.WO_ENEMYKILLER)
                        objectManager.RegisterObject(new StageElements.GrannyKillerBlock(obj.Position, Sprites.SpriteManager.Instance.GetSprite(wos.SpriteName), obj.BoundingRectangle));
                    else if (obj.woType == WOType.WO_LADDER)
                        objectManager.RegisterObject(new StageElements.ClimbableBlock(obj.Position, Sprites.SpriteManager.Instance.GetSprite(wos.SpriteName)));
                    else if (obj.woType == WOType.WO_PLAYERSTART)
                        DALVEVIK.Objects.Cat.Current.Position = obj.Position;
                    else if (obj.woType == WOType.WO_ENEMYSPAWN)
                    {
                        // At most one spawn point is made per tile ID, and later tiles with an ID
                        // already known are skipped.
                        if (StageElements.SpawnPoint.Get(tile.ID) == null)
                            new StageElements.EnemySpawnPoint(tile.ID, tile.Position, wos.SpriteName, wos.Animation, wos.BoundingRectangle, Settings.EnemySettings.Get(wos.Settings), wos.Value);
                    }
                    else if (obj.woType == WOType.WO_HUGCANNON)
                    {
                        if (StageElements.SpawnPoint.Get(tile.ID) == null)
                            new StageElements.HugCannonSpawnPoint(tile.ID, tile.Position, wos.SpriteName, wos.Animation, wos.BoundingRectangle, Settings.EnemySettings.Get(wos.Settings), wos.Value);
                    }
                    else if (obj.woType == WOType.WO_POWERUP)
                    {
                        // One power-up block per tile ID, and the ID's text doubles as its name,
                        // which PowerUpQue looks up.
                        if (StageElements.AutomaticGravityGunBlock.Get(tile.ID) == null)
                        {
                            objectManager.RegisterObject(new StageElements.AutomaticGravityGunBlock(tile.Position, Sprites.SpriteManager.Instance.GetSprite("pickup"), tile.ID, tile.ID.ToString()));
                        }
                    }
                    else if (obj.woType == WOType.WO_ANIMATED)
                    {
                        Sprites.Objects.AnimatedObject animated = new Sprites.Objects.AnimatedObject(obj.Position, Sprites.SpriteManager.Instance.GetSprite(wos.SpriteName), wos.Animation);
                        objectManager.RegisterObject(animated);
                        DeRail_2D.Components.GameStates.GameState.Current.GetDrawManager("BasicDrawManager").Subscribe(animated);

                        // With three or more values, they give the pivot x, pivot y and rotation;
                        // otherwise the defaults stay.
                        if (wos.Value.Count >= 3)
                        {
                            animated.rotationPoint = new Vector2(wos.Value[0], wos.Value[1]);
                            animated.rotation = wos.Value[2];
                        }
                        animated.seed = 0;
                    }
                    else if (obj.woType == WOType.WO_BREAKABLE)
                        objectManager.RegisterObject(new StageElements.BreakableBlock(obj.Position, Sprites.SpriteManager.Instance.GetSprite(wos.SpriteName)));
                    else
                        System.Console.WriteLine("Could not find object of type " + obj.woType);
                }

                loadingProgress++;
            }
        }
    }
}
