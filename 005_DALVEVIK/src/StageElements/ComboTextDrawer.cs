/*
 * Draws short-lived floating text such as combo counters. Each entry drifts upward and shrinks
 * until its time runs out, and new entries push nearby older ones upward so they do not overlap.
 * It is a singleton registered for post-update and post-draw. NewComboTextDrawer replaces it with
 * a fresh instance after unregistering the old one.
 */
using System.Collections.Generic;
using DeRail_2D;
using DeRail_2D.Components;
using DeRail_2D.Components.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DALVEVIK.StageElements
{
    class ComboTextDrawer : SystemComponent
    {
        protected static ComboTextDrawer instance;

        private SpriteBatch spritebatch;
        private SpriteFont font;

        public static ComboTextDrawer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ComboTextDrawer();
                }
                return instance;
            }
        }

        class ComboTextInfo
        {
            public string Text;
            public float Time;
            public float Scale;
            public Vector2 Position;
            public ComboTextInfo(string text, float time, float scale, Vector2 position)
            {
                this.Text = text;
                this.Time = time;
                this.Scale = scale;
                this.Position = position;
            }
            /// <summary>
            /// Returns false once time is up, and the caller then removes the entry. Otherwise the
            /// scale falls by 0.5 and Y by 100 per second.
            /// </summary>
            public bool Update(float t)
            {
                Time -= t;
                if (Time <= 0)
                {
                    return false;
                }
                Scale -= .5f * t;
                Position.Y -= 100 * t;
                return true;
            }
        }
        List<ComboTextInfo> texts = new List<ComboTextInfo>();

        protected ComboTextDrawer()
        {
            DeRailGame.Instance.AddPostDrawComponent(this);
            DeRailGame.Instance.AddPostUpdateComponent(this);

            spritebatch = DeRailGame.Instance.SpriteBatch;
            
            font = FontProvider.Get("D3Globalism_36");
        }
        //Creates a completely new ComboTextDrawer
        public static void NewComboTextDrawer()
        {
            if (instance != null)
            {
                DeRailGame.Instance.RemovePostDrawComponent(instance);
                DeRailGame.Instance.RemovePostUpdateComponent(instance);
            }

            instance = new ComboTextDrawer();
        }

        public void AddText(string text, float time, float scale, Vector2 position)
        {
            // Scale is capped at 5. The loop walks back from the newest entry. Each older entry
            // within 36 times the next entry's scale on both axes is lifted to 30 times that scale
            // above it, and the check continues from its new spot; the first entry far enough away
            // stops the walk. Example: a new text at scale 1 and y 200 lifts an older one at y 210
            // to y 170.
            texts.Add(new ComboTextInfo(text, time, System.Math.Min(scale, 5), position));
            Vector2 displacement = Vector2.Zero;
            for (int i = texts.Count - 2; i >= 0; i--)
            {
                displacement = texts[i].Position - position;
                if (System.Math.Abs(displacement.X) < 36 * texts[i + 1].Scale && System.Math.Abs(displacement.Y) < 36 * texts[i + 1].Scale)
                {
                    texts[i] = new ComboTextInfo(texts[i].Text, texts[i].Time, texts[i].Scale, new Vector2(texts[i].Position.X, position.Y - 30 * texts[i + 1].Scale));
                    position = texts[i].Position;
                }
                else
                {
                    break;
                }
            }
        }
        public void Clear()
        {
            texts.Clear();
        }

        protected override void UpdateLogic(float deltaTime, bool guide, bool paused)
        {
            // The index advances only when nothing was removed, so a removal does not skip the
            // next entry.
            for (int i = 0; i < texts.Count; )
            {
                if (!texts[i].Update(deltaTime))
                    texts.RemoveAt(i);
                else
                    ++i;
            }
        }

        protected override void DrawLogic(float deltaTime, bool guide, bool paused)
        {
            // Uses its own Begin/End pair on the shared SpriteBatch. Entries are drawn in list
            // order, so the newest is drawn last.
            spritebatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            for (int i = 0; i < texts.Count; i++)
            {
                spritebatch.DrawString(font, texts[i].Text, texts[i].Position, Color.White, 0, Vector2.Zero, texts[i].Scale, SpriteEffects.None, 0);
            }
            spritebatch.End();
        }
    }
}
