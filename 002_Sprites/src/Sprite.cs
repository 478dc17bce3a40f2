/*
 * Describes a sprite sheet: a texture cut into equal cells of SpriteSize with Separation pixels
 * between them, named animations that each start on a row given by their Origin, and an anchor
 * Offset that marks which cell pixel lands on the draw position. Sprites are read from and written
 * to a .compsprite binary layout; the loaders parse a file, load its texture and register the
 * sprite with SpriteManager. Update, called from SpriteManager, derives FrameCounts from the
 * texture once and advances every animation's timer. The Draw methods turn the current frame into
 * a source rectangle, cull it against the view, trim it and draw it with a SpriteBatch. SIDs are
 * kept distinct through a static registry shared by all sprites.
 */
using DeRail_2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Sprites
{
    public class Sprite
    {
        public string Name = "Unnamed Sprite";
        [XmlIgnore]
        public Texture2D Texture = null;

        public string TextureName = "";
        public string FileName = "";

        /// <summary>
        /// Cell width and height in pixels; a frame's source position along each axis is its index
        /// times SpriteSize plus Separation.
        /// </summary>
        public Vector2 SpriteSize = new Vector2(32, 64);
        public Vector2 Separation = new Vector2(0,0);
        /// <summary>
        /// Anchor inside a cell: the pixel drawn at the position passed to Draw. The default (16,
        /// 64) on a 32 by 64 cell is the bottom centre.
        /// </summary>
        public Vector2 Offset = new Vector2(16, 64);
        [XmlIgnore]
        public Vector2 FrameCounts = new Vector2(0, 0);
        /// <summary>
        /// Entries added straight to this public list reach the name map only when
        /// RefreshAnimations runs, and the draw methods look animations up by name.
        /// </summary>
        public List<SpriteAnimation> animations = new List<SpriteAnimation>();
        /// <summary>
        /// Name index over animations; AddAnimation keeps both in step and refuses a name already
        /// indexed.
        /// </summary>
        private Dictionary<string, SpriteAnimation> animationsByName = new Dictionary<string,SpriteAnimation>();

        private Rectangle bounds = new Rectangle();

        private static List<int> UsedSIDs = new List<int>();
        private static int NextSID = 1;
        /// <summary>
        /// Returns the first SID at or above NextSID that is not in UsedSIDs, without registering
        /// it; the SID setter does that. With 1 and 2 in use and NextSID at 1 it returns 3. NextSID
        /// never moves back, so freed numbers below it are not generated again.
        /// </summary>
        protected static int GenerateSID()
        {
            while (UsedSIDs.Contains(NextSID))
                ++NextSID;
            return NextSID;
        }

        private int sid = -1;
        /// <summary>
        /// Setting frees the old SID from the registry, then registers the given value or, for -1,
        /// generates and registers a fresh one.
        /// </summary>
        public int SID {
            get { return sid; }
            set {
                if (sid >= 0)
                {
                    UsedSIDs.Remove(sid);
                }
                if (value == -1)
                {
                    sid = GenerateSID();
                    UsedSIDs.Add(sid);
                }
                else
                {
                    UsedSIDs.Add(value);
                    sid = value; 
                }
            } 
        }
        public Sprite()
        {
            SID = GenerateSID();            
        }
            
        public Sprite(int sid) 
        {
            this.SID = sid;
        }
        /// <summary>
        /// Reads fields in exactly the order AppendToStream writes them: SID, Name, TextureName,
        /// six floats for SpriteSize, Separation and Offset, an animation count, then each
        /// animation. Changing one side alone breaks reading of .compsprite files. The texture is
        /// not loaded here.
        /// </summary>
        public Sprite(BinaryReader reader, string filename)
        {
            FileName = filename;
            SID = reader.ReadInt32();
            Name = reader.ReadString();
            TextureName = reader.ReadString();
            SpriteSize.X = reader.ReadSingle();
            SpriteSize.Y = reader.ReadSingle();
            Separation.X = reader.ReadSingle();
            Separation.Y = reader.ReadSingle();
            Offset.X = reader.ReadSingle();
            Offset.Y = reader.ReadSingle();
            int numAnims = reader.ReadInt32();
            for (int i = 0; i < numAnims; ++i)
            {
                AddAnimation(new SpriteAnimation(reader));
            }
        }

        /// <summary>
        /// The first animation added under a name wins; later ones with that name are ignored.
        /// </summary>
        public void AddAnimation(SpriteAnimation anim)
        {
            if (!animationsByName.ContainsKey(anim.Name))
            {
                animations.Add(anim);
                animationsByName.Add(anim.Name, anim);
            }
        }
        public SpriteAnimation GetAnimation(string animationname) 
        {
            if (animationsByName.ContainsKey(animationname))
            {
                return animationsByName[animationname];
            }
            else
                return null;
        }
        /// <summary>
        /// Indexes any entries added straight to the list, then returns null for an index outside 0
        /// to Count-1.
        /// </summary>
        public SpriteAnimation GetAnimation(int AnimationIndex)
        {
            if (animationsByName.Count < animations.Count)
                RefreshAnimations();
            if (AnimationIndex < 0 || AnimationIndex >= animations.Count)
                return null;
            return animations[AnimationIndex];
        }

        /// <summary>
        /// Places the cell so the Offset anchor lands on position: position (100, 200) with the
        /// default 32 by 64 size and (16, 64) offset gives X 84, Y 136. Coordinates are truncated
        /// to int before subtracting, and the returned struct is a copy of the reused field.
        /// </summary>
        public Rectangle GetBounds(Vector2 position)
        {
            bounds.Width = (int)(SpriteSize.X);
            bounds.Height = (int)(SpriteSize.Y);
            bounds.X = (int)(position.X) - (int)(Offset.X);
            bounds.Y = (int)(position.Y) - (int)(Offset.Y);
            
            return bounds;
        }

        /// <summary>
        /// Adds any listed animation whose name is missing from the map; does nothing when the map
        /// already has as many entries as the list.
        /// </summary>
        public void RefreshAnimations()
        {
            if (animationsByName.Count < animations.Count)
            {
                foreach (SpriteAnimation anim in animations)
                {
                    if (!animationsByName.ContainsKey(anim.Name))
                    {
                        animationsByName.Add(anim.Name, anim);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the image file itself from Content/ plus TextureName relative to the working
        /// directory, outside the content pipeline; returns false for an empty name or a missing
        /// file.
        /// </summary>
        public bool LoadTexture(GraphicsDevice gd)
        {
            if (string.IsNullOrEmpty(TextureName) || !File.Exists("Content/" + TextureName))
                return false;
            using (Stream stream = File.OpenRead("Content/" + TextureName))
                Texture = Texture2D.FromStream(gd, stream);
            return true;
        }

        /// <summary>
        /// Content pipeline asset names carry no extension, so a trailing .png is stripped. Only an
        /// empty name returns false; a missing asset makes ContentManager.Load throw.
        /// </summary>
        public bool LoadTexture(ContentManager content)
        {
            if (string.IsNullOrEmpty(TextureName))
                return false;
            string TextureAsset = TextureName;
            if (TextureAsset.EndsWith(".png"))
                TextureAsset = TextureAsset.Substring(0, TextureAsset.Length - 4);
            Texture = content.Load<Texture2D>(TextureAsset);
            return true;
        }

        /// <summary>
        /// Loads every .compsprite file directly inside the folder, not subfolders; a missing
        /// folder does nothing. Returned sprites are discarded because each loader registers its
        /// sprite with SpriteManager.
        /// </summary>
        public static void LoadAllCompressedInFolder(string folder, ContentManager content)
        {
            if (!Directory.Exists(folder))
                return;
            List<string> files = new List<string>();
            files.AddRange(Directory.GetFiles(folder, "*.compsprite"));
            foreach (string file in files)
            {
                LoadFromCompressedFile(file, content);
            }
        }

        public static void LoadAllCompressedInFolder(string folder, GraphicsDevice gd)
        {
            if (!Directory.Exists(folder))
                return;
            List<string> files = new List<string>();
            files.AddRange(Directory.GetFiles(folder, "*.compsprite"));
            foreach (string file in files)
            {
                LoadFromCompressedFile(file, gd);
            }
        }

        /// <summary>
        /// Creates or overwrites the file in the .compsprite layout. Returns false if creation or
        /// any write throws; writer and stream are closed either way.
        /// </summary>
        public bool SaveToCompressedFile(string filename)
        {
            Stream fs = null;
            bool result = true;
            BinaryWriter bw = null;
            try
            {
                fs = File.Create(filename);
                bw = new BinaryWriter(fs);
                result = AppendToStream(bw);
            }
            catch(Exception)
            {
                result = false;
            }
            finally
            {
                if (bw != null)
                { bw.Flush(); bw.Close(); }
                if(fs != null)
                fs.Close();
            }
            return result;
        }

        /// <summary>
        /// Returns null when the file does not exist. Exceptions are swallowed: a parse failure
        /// returns null, while a failure after parsing, such as a missing texture asset, returns
        /// the sprite unregistered and possibly without a texture.
        /// </summary>
        public static Sprite LoadFromCompressedFile(string filename, ContentManager content)
        {
            if (!File.Exists(filename))
                return null;
            Stream fs = null;
            Sprite sp = null;
            BinaryReader br = null;
            try 
            {
                fs = File.OpenRead(filename);
                br = new BinaryReader(fs);
                sp = new Sprite(br, filename);
                sp.RefreshAnimations();
                sp.LoadTexture(content);
                SpriteManager.Instance.AddSprite(sp);
            }
            catch (Exception) { }
            finally
            {
                if (br != null) br.Close();
                if (fs != null) fs.Close();
            }
            return sp;
        }

        /// <summary>
        /// Here a missing image file only leaves Texture null, because this LoadTexture returns
        /// false instead of throwing, so the sprite is still registered.
        /// </summary>
        public static Sprite LoadFromCompressedFile(string filename, GraphicsDevice graphicsdevice)
        {
            if (!File.Exists(filename))
                return null;
            Stream fs = null;
            Sprite sp = null;
            BinaryReader br = null;
            try
            {
                fs = File.OpenRead(filename);
                br = new BinaryReader(fs);
                sp = new Sprite(br, filename);
                sp.RefreshAnimations();
                sp.LoadTexture(graphicsdevice);
                SpriteManager.Instance.AddSprite(sp);
            }
            catch (Exception) { }
            finally
            {
                if (br != null) br.Close();
                if (fs != null) fs.Close();
            }
            return sp;
        }

        /// <summary>
        /// Writes the layout the BinaryReader constructor reads. Returns false at the first
        /// animation that fails or on any exception, and the stream may then hold a partial record.
        /// </summary>
        public bool AppendToStream(BinaryWriter writer)
        {
            try
            {
                writer.Write(SID);
                writer.Write(Name);
                writer.Write(TextureName);
                writer.Write(SpriteSize.X);
                writer.Write(SpriteSize.Y);
                writer.Write(Separation.X);
                writer.Write(Separation.Y);
                writer.Write(Offset.X);
                writer.Write(Offset.Y);
                writer.Write(animations.Count);
                foreach (SpriteAnimation anim in animations)
                {
                    if (!anim.AppendToStream(writer))
                        return false;
                }

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// FrameCounts is computed on the first update that finds a texture: 256 pixels wide with
        /// 32-pixel cells and no separation gives 8 columns. Float division means a partial edge
        /// cell yields a fractional count. Animations added straight to the list are indexed before
        /// every timer advances.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (Texture != null && FrameCounts.LengthSquared() == 0)
            {
                FrameCounts.X = Texture.Width / (SpriteSize.X + Separation.X);
                FrameCounts.Y = Texture.Height / (SpriteSize.Y + Separation.Y);
            }
            RefreshAnimations();
            foreach (SpriteAnimation anim in animations)
            {
                anim.Update(deltaTime);
            }
        }

        /// <summary>
        /// Draws the animation's idle frame into target, keeping the cell's aspect ratio and
        /// centring it along the shrunk axis; nothing is drawn without a texture or for an unknown
        /// name.
        /// </summary>
        public void DrawPreview(string animation, Rectangle target, SpriteBatch spriteBatch)
        {
            if (Texture == null)
                return;
            SpriteAnimation animation_ref = null;
            if (animationsByName.ContainsKey(animation))
            {
                animation_ref = animationsByName[animation];
            }
            if (animation_ref == null)
                return;
            int frame = animation_ref.IdleFrame;
            Vector2 size = Vector2.Zero;
            Vector2 source = Vector2.Zero;
            Vector2 sourceOffset = Vector2.Zero;
            Vector2 offset = Offset;
            Rectangle textureRect = new Rectangle(0, 0, (int)SpriteSize.X, (int)SpriteSize.Y);
            // A frame past the end of a texture row wraps onto the following rows, counted from
            // the animation's Origin row: with 8 columns, frame 10 becomes column 2 one row below
            // Origin.
            if (FrameCounts.LengthSquared() > 0 && frame >= FrameCounts.X)
            {
                int rows = frame / (int)FrameCounts.X;
                frame -= rows * (int)FrameCounts.X;
                source.Y = (animation_ref.Origin + rows) * (SpriteSize.Y + Separation.Y);
                source.X = frame * (SpriteSize.X + Separation.X);                
            }
            else
            {
                source.Y = animation_ref.Origin * (SpriteSize.Y + Separation.Y);
                source.X = frame * (SpriteSize.X + Separation.X);
            }
            if (offset.X < Offset.X)
            {
                size.X -= Offset.X - offset.X;
                sourceOffset.X += Offset.X - offset.X;
            }
            if (offset.Y < Offset.Y)
            {
                size.Y -= Offset.Y - offset.Y;
                sourceOffset.Y += Offset.Y - offset.Y;
            }
            if(offset.X > textureRect.Width - (SpriteSize.X - Offset.X))
            {
                size.X -= offset.X - (textureRect.Width - (SpriteSize.X - Offset.X));
            }
            if(offset.Y > textureRect.Height - (SpriteSize.Y - Offset.Y))
            {
                size.Y -= offset.Y - (textureRect.Height - (SpriteSize.Y - Offset.Y));
            }
            Rectangle sourceRect = new Rectangle((int)(source.X + sourceOffset.X), (int)(source.Y + sourceOffset.Y), (int)(SpriteSize.X + size.X), (int)(SpriteSize.Y + size.Y));
            // Height over width of the cell. For 32 by 64 the ratio is 2, so a 100 by 100 target
            // becomes 50 wide and moves 25 right; a ratio below 1 shrinks the height instead, and
            // a square cell leaves target unchanged.
            float ratio = (float)sourceRect.Height / (float)sourceRect.Width;
            if (ratio < 1.0f)
            {
                int originalHeight = target.Height;
                target.Height = (int)(target.Width * ratio);
                target.Y += (int)((originalHeight - target.Height) * .5f);
            }
            else if (ratio > 1.0f)
            {
                ratio = (float)sourceRect.Width / (float)sourceRect.Height;
                int originalWidth = target.Width;
                target.Width = (int)(target.Height * ratio);
                target.X += (int)((originalWidth - target.Width) * .5f);
            }
            spriteBatch.Draw(Texture, target, sourceRect, Color.White);      
        }

        /// <summary>
        /// position is relative to the view's top-left, and view.X and view.Y are added back to
        /// place it on screen. Nothing is drawn without a texture, for an unknown name, or when the
        /// cell lies wholly left of or above the view or starts past its right or bottom edge.
        /// </summary>
        public void Draw(Vector2 position, string animation, bool idle, byte seed, Rectangle view, SpriteBatch spritebatch)
        {
            if (Texture == null)
                return;
            SpriteAnimation animation_ref = null;
            if (animationsByName.ContainsKey(animation))
            {
                animation_ref = animationsByName[animation];
            }
            if (animation_ref == null)
                return;
            if (position.X < -(SpriteSize.X - Offset.X) || position.Y < -(SpriteSize.Y - Offset.Y))
                return;
            if (position.X > view.Width + Offset.X || position.Y > view.Height + Offset.Y)
                return;
            // seed shifts the frame modulo NumFrames so sprites sharing an animation run at
            // different phases: with 4 frames, current frame 3 and seed 6, the shift is 2 and 5
            // wraps to 1. Idle then replaces the result with IdleFrame.
            int frame = animation_ref.CurrentFrame;
            frame += seed % animation_ref.NumFrames;
            if (frame >= animation_ref.NumFrames)
                frame -= animation_ref.NumFrames;            
            if(frame<0)
                frame = 0;
            if (idle)
                frame = animation_ref.IdleFrame;
            Vector2 size = Vector2.Zero;
            Vector2 source = Vector2.Zero;
            Vector2 sourceOffset = Vector2.Zero;
            if (FrameCounts.LengthSquared() > 0 && frame >= FrameCounts.X)
            {
                int rows = frame / (int)FrameCounts.X;
                frame -= rows * (int)FrameCounts.X;
                source.Y = (animation_ref.Origin + rows) * (SpriteSize.Y + Separation.Y);
                source.X = frame * (SpriteSize.X + Separation.X);                
            }
            else
            {
                source.Y = animation_ref.Origin * (SpriteSize.Y + Separation.Y);
                source.X = frame * (SpriteSize.X + Separation.X);
            }
            // Near the top or left edge, the source is shifted and shrunk by how much the anchor lies
            // inside the edge, and the draw position is shifted to match.
            if (position.X < Offset.X)
            {
                size.X -= Offset.X - position.X;
                sourceOffset.X += Offset.X - position.X;
            }
            if (position.Y < Offset.Y)
            {
                size.Y -= Offset.Y - position.Y;
                sourceOffset.Y += Offset.Y - position.Y;
            }

            Rectangle sourceRect = new Rectangle((int)(source.X + sourceOffset.X), (int)(source.Y + sourceOffset.Y), (int)(SpriteSize.X + size.X), (int)(SpriteSize.Y + size.Y));
            // Trims the source so it ends at the texture's right and bottom edges.
            if (sourceRect.X + sourceRect.Width > Texture.Width)
                sourceRect.Width -= (sourceRect.X + sourceRect.Width - Texture.Width);
            if (sourceRect.Y + sourceRect.Height > Texture.Height)
                sourceRect.Height -= (sourceRect.Y + sourceRect.Height - Texture.Height);
            // sourceOffset moves the destination by the amount cropped from the source: with
            // Offset.X 16 and position.X 10, six pixels are cut from the cell's left and drawing
            // starts exactly at view.X.
            Rectangle drawRect = new Rectangle((int)(position.X - Offset.X + view.X + sourceOffset.X), (int)(position.Y - Offset.Y + view.Y + sourceOffset.Y), sourceRect.Width, sourceRect.Height);
            spritebatch.Draw(Texture, drawRect, sourceRect, Color.White);
        }

        /// <summary>
        /// Adds tint, scale, rotation and flip, but no top or left clipping: size and sourceOffset
        /// stay zero, so the whole cell, trimmed only at the texture edge, is drawn.
        /// </summary>
        public void Draw(Vector2 position, string animation, bool idle, byte seed, Rectangle view, SpriteBatch spritebatch, float scale, float rotation, Vector2 rotationPoint, SpriteEffects effect, Color color)
        {
            if (Texture == null)
                return;
            SpriteAnimation animation_ref = null;
            if (animationsByName.ContainsKey(animation))
            {
                animation_ref = animationsByName[animation];
            }
            if (animation_ref == null)
                return;
            if (position.X < -(SpriteSize.X - Offset.X) || position.Y < -(SpriteSize.Y - Offset.Y))
                return;
            if (position.X > view.Width + Offset.X || position.Y > view.Height + Offset.Y)
                return;
            int frame = animation_ref.CurrentFrame;
            frame += seed % animation_ref.NumFrames;
            if (frame >= animation_ref.NumFrames)
                frame -= animation_ref.NumFrames;
            if (frame < 0)
                frame = 0;
            if (idle)
                frame = animation_ref.IdleFrame;
            Vector2 size = Vector2.Zero;
            Vector2 source = Vector2.Zero;
            Vector2 sourceOffset = Vector2.Zero;
            if (FrameCounts.LengthSquared() > 0 && frame >= FrameCounts.X)
            {
                int rows = frame / (int)FrameCounts.X;
                frame -= rows * (int)FrameCounts.X;
                source.Y = (animation_ref.Origin + rows) * (SpriteSize.Y + Separation.Y);
                source.X = frame * (SpriteSize.X + Separation.X);
            }
            else
            {
                source.Y = animation_ref.Origin * (SpriteSize.Y + Separation.Y);
                source.X = frame * (SpriteSize.X + Separation.X);
            }

            Rectangle sourceRect = new Rectangle((int)(source.X + sourceOffset.X), (int)(source.Y + sourceOffset.Y), (int)(SpriteSize.X + size.X), (int)(SpriteSize.Y + size.Y));
            if (sourceRect.X + sourceRect.Width > Texture.Width)
                sourceRect.Width -= (sourceRect.X + sourceRect.Width - Texture.Width);
            if (sourceRect.Y + sourceRect.Height > Texture.Height)
                sourceRect.Height -= (sourceRect.Y + sourceRect.Height - Texture.Height);
            Rectangle destRect;
            // Scaling keeps the cell centred on its unscaled place: a 32-pixel-wide cell at scale
            // 0.5 is drawn 16 wide, starting 8 pixels further right.
            if (scale == 1f)
            {
                destRect = new Rectangle((int)(position.X - Offset.X + view.X + sourceOffset.X), (int)(position.Y - Offset.Y + view.Y + sourceOffset.Y), sourceRect.Width, sourceRect.Height);
            }
            else
            {
                destRect = new Rectangle((int)(position.X - Offset.X + view.X + sourceOffset.X + (1f - scale)*sourceRect.Width/2), (int)(position.Y - Offset.Y + view.Y + sourceOffset.Y + (1f -scale)*sourceRect.Height/2), (int)(sourceRect.Width * scale), (int)(sourceRect.Height * scale));
            }
            // rotationPoint is passed as SpriteBatch's rotation origin; layer depth is always 0.
            spritebatch.Draw(Texture, destRect, sourceRect, color, rotation, rotationPoint, effect, 0f);
        }

        /// <summary>
        /// Tinted variant with no scaling, rotation or top and left clipping.
        /// </summary>
        public void Draw(Vector2 position, string animation, bool idle, byte seed, Rectangle view, SpriteBatch spritebatch, Color color)
        {
            if (Texture == null)
                return;
            SpriteAnimation animation_ref = null;
            if (animationsByName.ContainsKey(animation))
            {
                animation_ref = animationsByName[animation];
            }
            if (animation_ref == null)
                return;
            if (position.X < -(SpriteSize.X - Offset.X) || position.Y < -(SpriteSize.Y - Offset.Y))
                return;
            if (position.X > view.Width + Offset.X || position.Y > view.Height + Offset.Y)
                return;
            int frame = animation_ref.CurrentFrame;
            frame += seed % animation_ref.NumFrames;
            if (frame >= animation_ref.NumFrames)
                frame -= animation_ref.NumFrames;
            if (frame < 0)
                frame = 0;
            if (idle)
                frame = animation_ref.IdleFrame;
            Vector2 size = Vector2.Zero;
            Vector2 source = Vector2.Zero;
            Vector2 sourceOffset = Vector2.Zero;
            if (FrameCounts.LengthSquared() > 0 && frame >= FrameCounts.X)
            {
                int rows = frame / (int)FrameCounts.X;
                frame -= rows * (int)FrameCounts.X;
                source.Y = (animation_ref.Origin + rows) * (SpriteSize.Y + Separation.Y);
                source.X = frame * (SpriteSize.X + Separation.X);
            }
            else
            {
                source.Y = animation_ref.Origin * (SpriteSize.Y + Separation.Y);
                source.X = frame * (SpriteSize.X + Separation.X);
            }

            Rectangle sourceRect = new Rectangle((int)(source.X + sourceOffset.X), (int)(source.Y + sourceOffset.Y), (int)(SpriteSize.X + size.X), (int)(SpriteSize.Y + size.Y));
            if (sourceRect.X + sourceRect.Width > Texture.Width)
                sourceRect.Width -= (sourceRect.X + sourceRect.Width - Texture.Width);
            if (sourceRect.Y + sourceRect.Height > Texture.Height)
                sourceRect.Height -= (sourceRect.Y + sourceRect.Height - Texture.Height);
            Rectangle drawRect = new Rectangle((int)(position.X - Offset.X + view.X + sourceOffset.X), (int)(position.Y - Offset.Y + view.Y + sourceOffset.Y), sourceRect.Width, sourceRect.Height);
            spritebatch.Draw(Texture, drawRect, sourceRect, color);
            
        }
    }
}
