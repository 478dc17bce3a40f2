/*
 * Runs one playable level. The constructor picks the level by index, and DoLoad builds the tile
 * map, collision strips, ladders, particle systems, the cat and its weapons. DoActivate hooks the
 * level into the pacing stack and the enemy counter. Each frame, Update advances collision, the
 * base update (held back while frozen), the game-over sequence, the particle systems and the
 * screen fade, while the draw hooks paint the background, map, particles and a wave progress bar
 * before copying the render target to screen at the fade opacity. OnNoMoreEnemies decides when the
 * level ends, and DoDeactivate undoes activation, popping the pace it pushed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeRail_2D.Components.GameStates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sprites;
using Tilesets;
using System.Xml.Serialization;
using DALVEVIK.Objects;
using DALVEVIK.Enemies;
using DALVEVIK.Weapons;
using DeRail_2D.Utils.Settings;
using DALVEVIK.Settings;
using DeRail_2D.Components.Update;
using DeRail_2D;
using DeRail_2D.Components.Draw;
using DALVEVIK.ParticleSystems;
using DeRail_2D.Components.Objects;
using DeRailInput;
using DeRailGUI;
using DALVEVIK.Session;
using DALVEVIK.StageElements;
using DALVEVIK.SaveGame;
using DeRail_2D.Components.Sound;
using DALVEVIK.Pacing;
using DALVEVIK.Interfaces;

namespace DALVEVIK.GameStates
{
    public class AdventureState : GameState, IFreeze, InGameState, IHasBGColor, IHasBGTexture
    {
        /// <summary>
        /// Set on activation and cleared on deactivation only if it still points at this instance;
        /// Update does nothing while it is null.
        /// </summary>
        public static AdventureState Current = null;

        Effect oldmovie;
        Texture2D noiseTexture;
        

        /// <summary>
        /// Seconds of timed freeze left. Update subtracts deltaTime each frame and holds back
        /// base.Update while this is above zero.
        /// </summary>
        float FreezeTime = 0;
        /// <summary>
        /// Set by the parameterless Freeze, which both the pause button and level completion use;
        /// only UnFreeze clears it.
        /// </summary>
        bool FreezeForever = false;

        Cat cat;
        SpriteFont font;
        /// <summary>
        /// Static, so the loading sprite is fetched once in PreLoad and reused by every later
        /// level.
        /// </summary>
        private static Sprite loadingSprite = null;

        /// <summary>
        /// Assigning any value restarts the fade. FadeIn starts from black (Opacity 0) with 2500 ms
        /// on the counter, FadeOut starts from full brightness with 3000 ms, and NoFade leaves
        /// Opacity at 1 and the counter at 0. Update then drives Opacity from the counter.
        /// </summary>
        public FadeState FadeSt
        {
            get { return _fadeState; }
            set
            {
                _fadeState = value;
                FadeCounter = 0;
                Opacity = 1;

                switch (_fadeState)
                {
                    case FadeState.FadeIn:
                        FadeCounter = FadeInTimeinMiliseconds;
                        Opacity = 0;
                        break;
                    case FadeState.FadeOut:
                        FadeCounter = FadeOutTimeinMiliseconds;
                        Opacity = 1;
                        break;
                    case FadeState.NoFade:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Milliseconds left in the current fade. Update lowers it by deltaTime * 1000, so
        /// deltaTime is treated as seconds.
        /// </summary>
        private float FadeCounter = 0;
        private FadeState _fadeState = FadeState.NoFade;
        private float FadeInTimeinMiliseconds = 2500;
        private float FadeOutTimeinMiliseconds = 3000;
        /// <summary>
        /// Brightness multiplier from 0 (black) to 1 that PostDrawLogic applies to the render
        /// target's colour.
        /// </summary>
        private float Opacity = 1;
        /// <summary>
        /// Static, so tilesets are loaded only on the first level; DoLoad still resets their tile
        /// size to 32 on every load.
        /// </summary>
        private static List<Tileset> Tilesets = null;
        private Tilemap Map;
        private List<WOTileLayer> WOTLs;
        /// <summary>
        /// Level index from the constructor, used for the background colour, the pace pushed on
        /// activation and the session's current level.
        /// </summary>
        private int Index = -1;
        private static XmlSerializer WOTSerializer = new XmlSerializer(typeof(WOTileset));
        /// <summary>
        /// Static list deserialised on the first load from every XML file in Content/Tilesets; a
        /// file that throws while loading is logged and left out.
        /// </summary>
        private static List<WOTileset> WOTs = null;

        public Color BGColor
        {
            get;
            set;
        }

        private float FadeTime = 0;
        private Texture2D bgTexture;
        private Vector2 BGOffset = Vector2.Zero;
        /// <summary>
        /// Null assignments are ignored and keep the previous texture. A texture stores an offset
        /// that centres it in the viewport: a 1280-wide view and an 800-wide texture give X = 640 -
        /// 400 = 240. The offset is taken at assignment time only.
        /// </summary>
        public Texture2D BGTexture
        {
            get
            {
                return bgTexture;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                else
                {
                    BGOffset = new Vector2(Demo.Current.ViewPort.View.Width / 2 - value.Width /2, Demo.Current.ViewPort.View.Height / 2 - value.Height / 2);
                    bgTexture = value;
                }
            }
        }
        
        private CatHands cathands;
        /// <summary>
        /// Static 1280x720 target created on the first load and shared by later levels;
        /// PostDrawLogic copies it to the screen.
        /// </summary>
        private static RenderTarget2D RenderTarget = null;
        private Texture2D ProgressBG, Progress, ProgressOverlay;

        /// <summary>
        /// Each particle system is created fresh in DoLoad, updated in Update, drawn in
        /// PostDrawLogic and nulled in DoDeactivate.
        /// </summary>
        ParticleSystems.YellowSparkle spawnSystem;
        ParticleSystems.SpiralOfDeath spiralSystem;
        ParticleSystems.MegaExplosion megaExplosionSystem;
        ParticleSystems.MegaShockwave megaShockwaveSystem;
        ParticleSystems.BouncingExplosion bouncingExplosionSystem;
        ParticleSystems.BouncingShockwave bouncingShockwaveSystem;

        ParticleSystems.CatBlood catBloodSystem;
        ParticleSystems.GravityHole gravityHole;
        ParticleSystems.HugGravityHole hugGravityHole;

        public Sprites.Sprite DeathSprite;
        int amountofLines= 0;
        private float Frame;
        

        public SoundManager SoundM
        {
            get;
            set;
        }

        public bool GameOver
        {
            get;
            set;
        }

        public bool ToDelete
        {
            get;
            set;
        }


        /// <summary>
        /// Seconds of delay in the game-over sequence: it counts from 1 down to 0 before the death
        /// animation plays, then on to -1 after it ends before the highscore screen opens.
        /// </summary>
        float EndPadding = 1;
        public bool EndAnimationFinished = false;

        /// <summary>
        /// The base class gets the level name for this index from LevelSettings, and the map file
        /// is later loaded by that name.
        /// </summary>
        public AdventureState(DeRailGame game, int index)
            : base(game, LevelSettings.GetLevel(index), false)
        {          
            Index = index;
            BGColor = LevelSettings.GetBGColor(Index);

            AddUpdateManager(new BasicUpdateManager( game));
            AddDrawManager(new BasicDrawManager(game));

            // The LevelProgress for this index is constructed here. The instance is not kept in a
            // field; later code reads LevelProgress.Current.
            new LevelProgress(index);
        }

        /// <summary>
        /// Fetches the loading sprite before loading starts, so LoadingDraw has something to show.
        /// </summary>
        protected override void PreLoad()
        {
            if (loadingSprite == null)
            {
                loadingSprite = SpriteManager.Instance.GetSprite("loading");
            }
            base.PreLoad();
        }

        protected override void DoLoad()
        {            
            font = DeRailGame.Instance.Content.Load<SpriteFont>(@"Fonts\Impact_24");

            // Static collision lines and spawn points from an earlier level are cleared before
            // this map adds its own.
            CollitionDetSAP.clearLines();
            SpawnPoint.Clear();

            // Only fetched when still null, so a DeathSprite assigned from outside is kept.
            if (DeathSprite == null)
            {
                DeathSprite = SpriteManager.Instance.GetSprite("CatDeath");
            }

            megaExplosionSystem = new ParticleSystems.MegaExplosion();
            spawnSystem = new ParticleSystems.YellowSparkle();
            spiralSystem = new ParticleSystems.SpiralOfDeath();
            gravityHole = new ParticleSystems.GravityHole();
            hugGravityHole = new ParticleSystems.HugGravityHole();
            megaShockwaveSystem = new ParticleSystems.MegaShockwave();
            bouncingExplosionSystem = new ParticleSystems.BouncingExplosion();
            bouncingShockwaveSystem = new ParticleSystems.BouncingShockwave();
            catBloodSystem = new ParticleSystems.CatBlood();
            // The new systems are published through static fields on spawn point, killer block and
            // enemy types. Positions is emptied so it holds only entries added during this load.
            EnemySpawnPoint.particleSystem = spawnSystem;
            GrannyKillerBlock.particleSystem = spiralSystem;
            GrannyKillerBlock.Positions.Clear();          

            
            EnemyBase.particleSystem = gravityHole;
            EnemyBase.hugparticleSystem = hugGravityHole;
            
            AddDrawManager(new CatDrawManager(Game, "CatDrawManager",100));            
            AddDrawManager(new BasicDrawManager(base.Game, "FrontLayer", 101));
            // Created only on the first load; later levels reuse the same target.
            if(RenderTarget == null)
                RenderTarget = new RenderTarget2D(this.GraphicsDevice, 1280, 720);

            if (Tilesets == null)
            {
                Tilesets = Tileset.LoadTilesets(Game.Content);
            }

            foreach (Tileset tileset in Tilesets)
            {
                // Tile size is forced to 32 on every load. The 32 and 16 offsets in
                // addPhysicsLayer rely on this size.
                tileset.TileSize = Vector2.One * 32;
            }

            // The map's edges size the object octree and both collision grids, and these are set
            // before any strip or ladder is added below.
            Map = Tilemap.LoadMap(base.Name);
            ObjectManager.ObjectTree = new DeRail_2D.OctTree(Map.GetEdges());

            CollitionDetSAP.setEdges(200, 200, Map.GetEdges());
            CollitionDetSAP.setEdgesD(200, 200, Map.GetEdges());

            //Adding special world objects

            foreach (TileLayer layer in Map.TileLayers)
            {
                // Layers drawn with the WorldObjects tileset become collision strips or ladders
                // rather than drawn tiles; see addPhysicsLayer.
                if (layer.TilesetName == "WorldObjects")
                {
                    addPhysicsLayer(layer);
                }
            }

            Map.InitializeLayers(Tilesets);

            // The hug enemy settings are added only once across loads, while the five weapon
            // settings files are read and added again on every load.
            if (!EnemySettings.Contains(@"Content/Params/hug.txt"))
                EnemySettings.Add("Content/Params/hug.txt", (EnemySettings)ObjectAnalyzer.FillObjectWithSettings(typeof(EnemySettings), @"Content/Params/hug.txt"));

            WeaponSettings.Add((WeaponSettings)ObjectAnalyzer.FillObjectWithSettings(typeof(WeaponSettings), @"Content/Params/gravitygun.txt"));
            WeaponSettings.Add((WeaponSettings)ObjectAnalyzer.FillObjectWithSettings(typeof(WeaponSettings), @"Content/Params/grenade.txt"));
            WeaponSettings.Add((WeaponSettings)ObjectAnalyzer.FillObjectWithSettings(typeof(WeaponSettings), @"Content/Params/megablaster.txt"));
            WeaponSettings.Add((WeaponSettings)ObjectAnalyzer.FillObjectWithSettings(typeof(WeaponSettings), @"Content/Params/bouncinggrenade.txt"));
            WeaponSettings.Add((WeaponSettings)ObjectAnalyzer.FillObjectWithSettings(typeof(WeaponSettings), @"Content/Params/agravitygun.txt"));

            ProgressBG = Game.Content.Load<Texture2D>("GUI\\InGame\\ProgressBG");
            Progress = Game.Content.Load<Texture2D>("GUI\\InGame\\Progress");
            ProgressOverlay = Game.Content.Load<Texture2D>("GUI\\InGame\\ProgressOverlay");

            

            if (WOTs == null)
            {
                WOTs = new List<WOTileset>();
                // Only the file name is logged on failure. A list that loaded partly stays
                // non-null, so later levels do not retry the failed files.
                foreach (string file in Directory.GetFiles("Content/Tilesets/", "*.xml"))
                {
                    try
                    {
                        using (Stream stream = File.OpenRead(file))
                            WOTs.Add((WOTileset)WOTSerializer.Deserialize(stream));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Problem loading " + file);
                    }                    
                }
            }

            int loadingProgress = 0;
            int totalLoadAmount = 0;            
            string loadingStatus = "";

            // The hands and the cat are registered before the weapons. Each weapon takes
            // Cat.Current as its owner and is then added to it in this order: gravity gun,
            // grenade, charged shot.
            cathands = new CatHands();
            ObjectManager.RegisterObject(cathands);
            cat = new Cat();
            ObjectManager.RegisterObject(cat);
            
            Sprite gravityBullet = SpriteManager.Instance.GetSprite("GravityBullet");

            // Spans -25 to 25 on both axes, so the box is centred on the weapon's position.
            Rectangle unitbox = new Rectangle(-25, -25, 50, 50);
            WeaponBase gravitygun = new WeaponBase(gravityBullet, gravityBullet, "GravityBullet", unitbox, 10, Cat.Current, WeaponSettings.Get("GravityGun"));
            ObjectManager.RegisterObject(gravitygun);

            WeaponBase grenade = new WeaponBase(gravityBullet, gravityBullet, "GravityGrenade", unitbox, 10, Cat.Current, WeaponSettings.Get("Grenade"));
            ObjectManager.RegisterObject(grenade);

            WeaponBase charged = new WeaponBase(gravityBullet, gravityBullet, "Charged", unitbox, 10, Cat.Current, WeaponSettings.Get("MegaBlaster"));
            ObjectManager.RegisterObject(charged);
            Cat.Current.addWeapon(gravitygun);
            Cat.Current.addWeapon(grenade);
            Cat.Current.addWeapon(charged);

            #region DEMO
            // The bouncing grenade is added as a fourth weapon only outside XNA trial mode.
            if (!(Guide.IsTrialMode))
            {
                   WeaponBase bouncinggrenade = new WeaponBase(gravityBullet, gravityBullet, "GravityBounce", unitbox, 10, Cat.Current, WeaponSettings.Get("BouncingGrenade"));
                   ObjectManager.RegisterObject(bouncinggrenade);
                   Cat.Current.addWeapon(bouncinggrenade);
            }
            #endregion

            // The three counters are locals passed by ref and are not read again after this call.
            ObjectExtractor.ExtractObjects(ref Map, ref Tilesets, ref WOTs, ref totalLoadAmount, ref loadingProgress, ref loadingStatus);
                   
            #region Mesh

            List<TileLayer> Layers = new List<TileLayer>();

            #endregion

            // Runs after extraction, once the map's layers have been initialised from the
            // tilesets.
            Map.InitializeTileTree();

            // Starts the level from black and brightens over 2500 ms.
            FadeSt = FadeState.FadeIn;
            // Both gravity-hole systems get the killer block positions gathered since the Clear
            // earlier in this method, along with their count.
            gravityHole.GravityHoles.SetValue(GrannyKillerBlock.Positions.ToArray());
            gravityHole.NumHoles.SetValue(GrannyKillerBlock.Positions.Count);

            hugGravityHole.GravityHoles.SetValue(GrannyKillerBlock.Positions.ToArray());
            hugGravityHole.NumHoles.SetValue(GrannyKillerBlock.Positions.Count);

            PaceMaker.Instance.Update(0);
            GC.Collect();

            base.DoLoad();
            
        }

        /// <summary>
        /// Draws the loading sprite's Idle animation at the centre of the viewport in screen space,
        /// on top of whatever the base loading screen draws.
        /// </summary>
        protected override void LoadingDraw(float deltaTime)
        {
            base.LoadingDraw(deltaTime);
            SpriteBatch.Begin();
            if (loadingSprite != null)
            {
                loadingSprite.Draw(new Vector2(Game.ViewPort.View.Width / 2, Game.ViewPort.View.Height / 2), "Idle", false, 0, Game.ViewPort.TransformedView, SpriteBatch);
            }
            SpriteBatch.End();
        }

        /// <summary>
        /// Once loading is done and the loading screen has faded to alpha 0 or below, the HUD GUI
        /// is activated. The check runs on every call that meets the condition.
        /// </summary>
        protected override void LoadingLogic(float deltaTime)
        {
            base.LoadingLogic(deltaTime);
            if (DoneLoading && LoadingScreenAlpha <= 0)
            {
                GUI.ActivateGUI("HUD");
            }
        }

        /// <summary>
        /// Only a layer with exactly two tiles of the same TileID becomes a strip; any other layer
        /// adds nothing. Two tiles with the same X make a vertical strip 32 wide, otherwise a
        /// horizontal strip 32 high through the first tile's Y. Each strip covers both end tiles in
        /// full.
        /// </summary>
        public void addPhysicsLayer(TileLayer layer)
        {
            if (layer.Tiles.Count == 2)
            {

                if (layer.Tiles[0].TileID != layer.Tiles[1].TileID)
                {
                    return;
                }

                SAPRectangle newLine;
                // Vertical case: both tiles share the X column, and the span runs from the higher
                // tile's top to the lower tile's bottom edge.
                if (layer.Tiles[0].Position.X == layer.Tiles[1].Position.X)
                {
                    // A vertical pair of tile 8 also registers a ClimbableBlock every 32 pixels
                    // from the top tile to the bottom tile inclusive. Tiles at Y 0 and 64 give
                    // blocks at 0, 32 and 64.
                    if (layer.Tiles[0].TileID == 8)
                    {
                        Vector2 ladderTop = new Vector2(layer.Tiles[0].Position.X, Math.Min(layer.Tiles[0].Position.Y, layer.Tiles[1].Position.Y));
                        Vector2 ladderBottom = new Vector2(ladderTop.X, Math.Max(layer.Tiles[0].Position.Y, layer.Tiles[1].Position.Y));
                        for (float y = ladderTop.Y; y <= ladderBottom.Y; y += 32f)
                        {
                            Vector2 lpos = new Vector2(ladderTop.X, y);
                            GameState.Current.ObjectManager.RegisterObject(new ClimbableBlock(lpos));
                        }
                    }
                    // With tiles at Y 0 and 64, the span is 64 + 32 - 0 = 96. The position becomes
                    // (X + 16, 48) and the size arguments are 16 and 48, which work out to the
                    // span's midpoint and half its width and height.
                    newLine = new SAPRectangle(new Vector2(layer.Tiles[0].Position.X, Math.Min(layer.Tiles[0].Position.Y, layer.Tiles[1].Position.Y)) + new Vector2(16, ((layer.Tiles[0].Position.Y + layer.Tiles[1].Position.Y) + 32 - Math.Min(layer.Tiles[0].Position.Y, layer.Tiles[1].Position.Y) * 2) / 2), 16, (Math.Max(layer.Tiles[0].Position.Y, layer.Tiles[1].Position.Y) + 32 - Math.Min(layer.Tiles[0].Position.Y, layer.Tiles[1].Position.Y)) / 2f);

                }
                else
                {
                    // Mirror of the vertical case along X. Tiles at X 0 and 96 give a span of 128,
                    // position (64, Y + 16), and size arguments 64 and 16.
                    newLine = new SAPRectangle(new Vector2(Math.Min(layer.Tiles[0].Position.X, layer.Tiles[1].Position.X), layer.Tiles[0].Position.Y) + new Vector2(((layer.Tiles[0].Position.X + layer.Tiles[1].Position.X) + 32 - Math.Min(layer.Tiles[0].Position.X, layer.Tiles[1].Position.X) * 2) / 2, 16), (Math.Max(layer.Tiles[0].Position.X, layer.Tiles[1].Position.X) + 32 - Math.Min(layer.Tiles[0].Position.X, layer.Tiles[1].Position.X)) / 2f, 16);
                }
                newLine.Friction = 1;
                newLine.Bounce = 1;
                newLine.Type = typeof(WorldObject);
                

                // The tile ID of the pair picks the collision kind. IDs not listed keep the
                // SAPRectangle's own Collidable value and the WorldObject type.
                switch (layer.Tiles[0].TileID)
                {
                    case 0: //INNER CORNER
                        newLine.Collidable = SAPRectangle.CollType.INNER;
                        break;
                    case 1: ///OUTER CORNER
                        newLine.Collidable = SAPRectangle.CollType.OUTER;
                        break;
                    case 2: ///NO BOUNCE
                        newLine.Collidable = SAPRectangle.CollType.NOBOUNCE;
                        break;
                    case 3: ///SINGLE SIDE
                        newLine.Collidable = SAPRectangle.CollType.SINGLE;
                        break;
                    case 4: /// NO COLLISION 
                        newLine.Collidable = SAPRectangle.CollType.NOCOLL;
                        break;
                    case 8:   ////LADDER
                        newLine.Collidable = SAPRectangle.CollType.LADDER;
                        newLine.Type = typeof(ClimbableBlock);
                        break;
                }
                // Ladders go to a separate ladder list and are not counted in amountofLines. A
                // horizontal pair of tile 8 is also added here as a ladder, though it gets no
                // ClimbableBlocks.
                if (newLine.Collidable != SAPRectangle.CollType.LADDER)
                {
                    CollitionDetSAP.addStrip(newLine);
                    amountofLines++;
                }
                else
                {
                    CollitionDetSAP.addLadder(newLine);
                }
            }
        }

        
        /// <summary>
        /// Pushes this level's pace and makes the state current. It then routes both the enemy
        /// counter's "no more enemies" event and the pace maker's "empty stack" event to
        /// OnNoMoreEnemies, after clearing per-level static helpers.
        /// </summary>
        protected override void DoActivate()
        {
            PaceMaker.Instance.Push(LevelSettings.GetPace(Index));

            GUI.DeactivateCurrent();
            PlaySession.Current.CurrentLevel = Index;
            Current = this;
            EnemyCounter.Clear();
            EnemyCounter.OnNoMoreEnemies(new NoMoreEnemies(OnNoMoreEnemies));
            PaceMaker.OnEmptyStack(new EmptyStack(OnNoMoreEnemies));
            AutomaticGravityGunBlock.Clear();
            WeaponBase.resetCurrentActive();
            ComboTextDrawer.Instance.Clear();
            HugCannonSpawnPoint.ClearKillList();
            base.DoActivate();
        }

        /// <summary>
        /// Undoes DoActivate and DoLoad: static particle helpers and all systems are cleared, then
        /// dropped. The cat and hands are unregistered, sounds are stopped, the pace pushed in
        /// DoActivate is popped and objects are flushed.
        /// </summary>
        protected override void DoDeactivate()
        {
            if (Current == this)
                Current = null;
            MegaShockwave.Clear();
            MegaExplosion.Clear();
            BouncingExplosion.Clear();
            BouncingShockwave.Clear();
            CatBlood.Clear();

            hugGravityHole.Clear();

            gravityHole.ClearParticles();
            megaExplosionSystem.ClearParticles();
            spawnSystem.ClearParticles();
            spiralSystem.ClearParticles();
            hugGravityHole.ClearParticles();
            megaShockwaveSystem.ClearParticles();
            bouncingExplosionSystem.ClearParticles();
            catBloodSystem.ClearParticles();
            megaExplosionSystem.ClearParticles();

            hugGravityHole = null;
            gravityHole = null;
            megaExplosionSystem = null;
            spawnSystem = null;
            spiralSystem = null;
            hugGravityHole = null;
            megaShockwaveSystem = null;
            bouncingExplosionSystem = null;
            catBloodSystem = null;
            megaExplosionSystem = null;
            font = null;

            cat.UnRegister();
            cathands.UnRegister();          

            // Sounds owned by both the level and the pace maker are cut immediately, so none carry
            // over into the next state.
            SoundManager.StopMine(this, AudioStopOptions.Immediate);
            SoundManager.StopMine(PaceMaker.Instance, AudioStopOptions.Immediate);
            PaceMaker.Instance.RemoveAllFromDraw();
            PaceMaker.Instance.Pop();
            ObjectManager.Flush();
            // Only the CatDrawManager is removed, looked up through GameState.Current rather than
            // this instance.
            RemoveDrawManager(GameState.Current.GetDrawManager("CatDrawManager"));

            base.DoDeactivate();
        }

        /// <summary>
        /// The background and progress bar textures are let go here, not disposed: the game's content
        /// manager owns them and hands them to the next level. The static tilesets and render target
        /// stay for the next level.
        /// </summary>
        protected override void UnloadContent()
        {
            bgTexture = null;
            Progress = null;
            ProgressBG = null;
            ProgressOverlay = null;
            base.UnloadContent();
        }

        /// <summary>
        /// During game over, the Death animation is drawn centred on the screen after the base
        /// draw, using the viewport's plain view.
        /// </summary>
        public override void Draw(float deltaTime)
        {
            base.Draw(deltaTime);
            if (GameOver)
            {
                SpriteBatch.Begin();
                DeathSprite.Draw(new Vector2(Demo.Current.ViewPort.View.Width / 2, Demo.Current.ViewPort.View.Height / 2), "Death", false, 0, Demo.Current.ViewPort.View, SpriteBatch);
                SpriteBatch.End();
            }
        }

        /// <summary>
        /// Replaces any remaining timed freeze rather than adding to it; it does not touch an
        /// endless freeze.
        /// </summary>
        public void Freeze(float time)
        {
            this.FreezeTime = time;
        }

        public void Freeze()
        {
            this.FreezeForever = true;
        }

        /// <summary>
        /// True during a timed freeze with time left, or during an endless freeze.
        /// </summary>
        public bool Frozen
        {
            get
            {
                return FreezeTime > 0 || FreezeForever;
            }
        }

        public void UnFreeze()
        {
            this.FreezeForever = false;
            this.FreezeTime = 0;
        }

        /// <summary>
        /// Has no effect while no level is current or once this state is marked for deletion.
        /// </summary>
        public override void Update(float deltaTime)
        {            
            if (Current == null || ToDelete)
                return;


            // Collision bookkeeping runs every frame, even while frozen.
            if (CollitionDetSAP.initialized)
                CollitionDetSAP.updateIDD();

            // The countdown happens before the check, so Freeze(0.5) at 60 fps holds back
            // base.Update for 30 frames.
            if (FreezeTime > 0)
                FreezeTime -= deltaTime;
            if (FreezeTime <= 0 && !FreezeForever)
                base.Update(deltaTime);
            

            // Game over: EndPadding first counts from 1 to 0 while the death animation waits. The
            // animation then advances each frame until it ends, after which EndPadding counts on
            // to -1.
            if (GameOver)
            {
                if (DeathSprite.GetAnimation("Death").Ended)
                {
                    if (EndPadding > -1)
                        EndPadding -= deltaTime;
                    else if (GUI.Current.Name != "Highscore" && !EndAnimationFinished)
                    {
                        // Runs once: while the Highscore GUI is active, the name check fails on
                        // later frames. Points and best combo are folded into the session before
                        // the entry is recorded, and retry is allowed because the player died.
                        SoundManager.StopMine(this, AudioStopOptions.Immediate);
                        SoundManager.StopMine(PaceMaker.Instance, AudioStopOptions.Immediate);
                        PlaySession.Current.TotalPoints += LevelProgress.Current.GetPoints();
                        if (PlaySession.Current.BestCombo < LevelProgress.Current.BestCombo)
                            PlaySession.Current.BestCombo = LevelProgress.Current.BestCombo;
                        PlaySession.Current.AddToHighscore();
                        GUIFactory.HighscoreCanRetry = true;
                        GUI.ActivateGUI("Highscore");
                    }
                }
                else
                {
                    if (EndPadding > 0)
                        EndPadding -= deltaTime;
                    else
                        DeathSprite.Update(deltaTime);
                }

            }
            else
            {

                // Particle systems advance whenever loading is done and the game is not over, even
                // while frozen, since they sit outside the freeze check.
                if (DoneLoading)
                {
                    spawnSystem.Update(deltaTime);
                    spiralSystem.Update(deltaTime);
                    gravityHole.Update(deltaTime);
                    hugGravityHole.Update(deltaTime);
                    catBloodSystem.Update(deltaTime);
                    bouncingExplosionSystem.Update(deltaTime);
                    bouncingShockwaveSystem.Update(deltaTime);
                    megaExplosionSystem.Update(deltaTime);
                    megaShockwaveSystem.Update(deltaTime);
            
                }
            }

            // Opacity is computed before the counter drops. With 1250 ms left, Opacity = 1 - 1250
            // / 2500 = 0.5. Once the counter goes negative, assigning NoFade restores Opacity 1.
            if (FadeSt == FadeState.FadeIn)
            {

                float opacityPerMillisecond = 1f / FadeInTimeinMiliseconds;
                Opacity = 1 - FadeCounter * opacityPerMillisecond;
                FadeCounter -= deltaTime * 1000;
                if (FadeCounter < 0)
                {
                    FadeSt = FadeState.NoFade;
                }
            }

            // Opacity falls linearly from 1 over 3000 ms. The counter is clamped at 0 and the
            // state stays FadeOut, so the screen stays black until FadeSt is set again.
            if (FadeSt == FadeState.FadeOut)
            {

                float opacityPerMillisecond = 1f / FadeOutTimeinMiliseconds;
                Opacity = FadeCounter * opacityPerMillisecond;
                FadeCounter -= deltaTime * 1000;
                if (FadeCounter < 0)
                {
                    FadeCounter = 0;
                }
            }
        }

        /// <summary>
        /// The level ends only when the pace stack is empty and no enemies are alive. If enemies
        /// are gone but paces remain, the current pace is skipped so the next one starts without
        /// waiting.
        /// </summary>
        public void OnNoMoreEnemies()
        {
            if (PaceMaker.Instance.StackHeight == 0 && EnemyCounter.NumLiveEnemies == 0)
            {
                LevelProgress.Current.ResetBonus();
                PlaySession.Current.TotalPoints += LevelProgress.Current.GetPoints();
                if (PlaySession.Current.BestCombo < LevelProgress.Current.BestCombo)
                    PlaySession.Current.BestCombo = LevelProgress.Current.BestCombo;

                Freeze();
                // The last level is index 6 in trial mode and LevelSettings.NumLevels - 1
                // otherwise. Finishing it records the highscore without retry, starts a new
                // session, saves and shows Highscore.
                if (PlaySession.Current.CurrentLevel == (Guide.IsTrialMode ? 6 : LevelSettings.NumLevels - 1))
                {
                    SoundManager.StopMine(GameState.Current, AudioStopOptions.Immediate);
                    SoundManager.StopMine(PaceMaker.Instance, AudioStopOptions.Immediate);
                    WeaponBase.StopCurrentActiveSounds();
                    
                    PlaySession.Current.AddToHighscore();
                    GUIFactory.HighscoreCanRetry = false;
                    PaceMaker.Instance.RemoveAllFromDraw();
                    PlaySession.NewSession();
                    SaveManager.Instance.Save();
                    GUI.ActivateGUI("Highscore");

                }
                else
                {
                    // Any other level advances the session's level index before saving, so the
                    // save points at the next level.
                    PlaySession.Current.CurrentLevel++;
                    SaveManager.Instance.Save();
                    GUI.ActivateGUI("LevelEnd");
                }

                // The completion cue plays in both branches, after the GUI switch.
                SoundManager.PlayCue("Level_Complete", this);                
            }
            else
            {
                // Reached when an event fires while paces are still queued.
                if (EnemyCounter.NumLiveEnemies == 0)
                {
                    PaceMaker.Instance.Current.Skip();
                }
            }
        }
        
        /// <summary>
        /// The pace maker, level progress and spawn points advance before the base pre-update
        /// logic.
        /// </summary>
        protected override void PreUpdateLogic(float deltaTime)
        {
            PaceMaker.Instance.Update(deltaTime);
            if(LevelProgress.Current != null)
                LevelProgress.Current.Update(deltaTime);

            SpawnPoint.Update(deltaTime);
            base.PreUpdateLogic(deltaTime);

        }

        /// <summary>
        /// A state marked for deletion removes the current state by name and skips the pause check.
        /// </summary>
        protected override void PostUpdateLogic(float deltaTime)
        {
            if (ToDelete)
            {
                DeleteState(GameState.Current.Name);
                return;
            }

            // Start pauses the level: an endless freeze stops base updates, playing sounds are
            // paused and the Pause GUI is shown.
            if (InputHelper.Instance.IsButtonPressed(Buttons.Start))
            {
                Freeze();
                SoundManager.PauseAllPlaying(this);
                GUI.ActivateGUI("Pause");
                PaceMaker.Instance.RemoveAllFromDraw();
            }
            base.PostUpdateLogic(deltaTime);
        }

        /// <summary>
        /// Clears to the level's colour, draws the centred background texture if one is set, then
        /// draws the map using the viewport's current view and position.
        /// </summary>
        protected override void PreDrawLogic(float deltaTime)
        {            
            GraphicsDevice.Clear(BGColor);

            if (BGTexture != null)
            {
                SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                SpriteBatch.Draw(bgTexture, BGOffset, Color.White);
                SpriteBatch.End();
            }            
            Map.View = Game.ViewPort.View;
            Map.Position = Game.ViewPort.Position;
            Map.Draw(SpriteBatch);
        }

        /// <summary>
        /// Each particle system gets the viewport's view and projection matrices before drawing,
        /// then the progress bar and the final copy to screen follow.
        /// </summary>
        protected override void PostDrawLogic(float deltaTime)
        {
            spawnSystem.SetCamera(Game.ViewPort.ViewMatrix, Game.ViewPort.ProjectionMatrix);
            spawnSystem.Draw(deltaTime);

            spiralSystem.SetCamera(Game.ViewPort.ViewMatrix, Game.ViewPort.ProjectionMatrix);
            spiralSystem.Draw(deltaTime);

            gravityHole.SetCamera(Game.ViewPort.ViewMatrix, Game.ViewPort.ProjectionMatrix);
            gravityHole.Draw(deltaTime);

            megaExplosionSystem.SetCamera(Game.ViewPort.ViewMatrix, Game.ViewPort.ProjectionMatrix);
            megaExplosionSystem.Draw(deltaTime);

            megaShockwaveSystem.SetCamera(Game.ViewPort.ViewMatrix, Game.ViewPort.ProjectionMatrix);
            megaShockwaveSystem.Draw(deltaTime);

            hugGravityHole.SetCamera(Game.ViewPort.ViewMatrix, Game.ViewPort.ProjectionMatrix);
            hugGravityHole.Draw(deltaTime);

            bouncingExplosionSystem.SetCamera(Game.ViewPort.ViewMatrix, Game.ViewPort.ProjectionMatrix);
            bouncingExplosionSystem.Draw(deltaTime);
            bouncingShockwaveSystem.SetCamera(Game.ViewPort.ViewMatrix, Game.ViewPort.ProjectionMatrix);
            bouncingShockwaveSystem.Draw(deltaTime);
            
            catBloodSystem.SetCamera(Game.ViewPort.ViewMatrix, Game.ViewPort.ProjectionMatrix);
            catBloodSystem.Draw(deltaTime);

            hugGravityHole.SetCamera(Game.ViewPort.ViewMatrix, Game.ViewPort.ProjectionMatrix);
            hugGravityHole.Draw(deltaTime);

            // The progress bar sits at (890, 75). Its fill width is 256 / Length * Position + 1,
            // so Length 100 at Position 50 gives 129 pixels, and it shows the full 256 when no
            // pace is current.
            Vector2 pos = new Vector2(890,75);
            int x = (int)pos.X;
            int y = (int)pos.Y;

            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);      
            SpriteBatch.Draw(ProgressBG, pos, Color.White);
            SpriteBatch.Draw(Progress, new Rectangle(x, y,
                PaceMaker.Instance.Current == null ? 256 : (int)((256.0f / PaceMaker.Instance.Current.Length) * PaceMaker.Instance.Current.Position + 1),24), Color.White);
            SpriteBatch.Draw(ProgressOverlay, pos, Color.White);
            SpriteBatch.End();

            // Drawing switches to the back buffer and copies the render target there with each
            // colour channel scaled by Opacity, so the fades darken the whole frame.
            GraphicsDevice.SetRenderTarget(null);
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            SpriteBatch.Draw(RenderTarget, Vector2.Zero, new Color(Opacity, Opacity, Opacity, 1));
            SpriteBatch.End();

            base.PostDrawLogic(deltaTime);


        }
    }
}
