/*
 * Pacing entry that shows a line of centred text for a set time. The constructor parses
 * "text,font,seconds[,r,g,b]". Execute resets the timer and adds the entry to PaceMaker's draw
 * list, and Draw, called from that list, counts TimeShown up and removes the entry once TimeToShow
 * is reached.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using DeRail_2D;
using DALVEVIK.Interfaces;
using DeRail_2D.Components.Content;
using System.Globalization;

namespace DALVEVIK.Pacing
{
    public class TextQue : PaceQue, IDraw
    {
        public string       Text = "";
        public SpriteFont   Font;
        public float        TimeToShow  = 1.0f;
        public float        TimeShown   { get; protected set; }
        public Color        Color       = Color.White;

        public TextQue(float timing, string parameters)
            : base(timing)
        {
            // "You suck at this!,CoolFont,3"

            string[] split  = parameters.Split(',');
            // The text is everything before the first comma, so it cannot contain a comma; at
            // least three parts are required.
            Text            = split[0];
            Font            = FontProvider.Get(split[1]);
            TimeToShow      = float.Parse(split[2], CultureInfo.InvariantCulture.NumberFormat);

            // The colour is read only when exactly six parts are given; otherwise it stays white.
            if (split.Length == 6)
            {
                int r = 0, g = 0, b = 0;

                r = int.Parse(split[3]);
                g = int.Parse(split[4]);
                b = int.Parse(split[5]);

                this.Color = new Color(r, g, b);
            }
        }

        public override void Execute()
        {
            if (Font != null)
            {
                // Reset here so every execution shows the text for a full TimeToShow.
                this.TimeShown = 0;
                PaceMaker.AddToDraw(this);
            }
        }


        #region IDraw Members

        public void Draw(float deltaTime)
        {
            TimeShown += deltaTime;
            // Removal is requested before drawing, so the text still appears on the frame where
            // its time runs out.
            if (TimeShown >= TimeToShow)
            {
                PaceMaker.RemoveFromDraw(this);
            }

            if (Font == null)
            {
                PaceMaker.RemoveFromDraw(this);
            }


            DeRailGame.Instance.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            // Centres the text on (640,360): text that measures 200 by 40 is drawn from (540,340).
            DeRailGame.Instance.SpriteBatch.DrawString(Font,
                                                       Text,
                                                       new Vector2(640, 360) - Font.MeasureString(Text) * 0.5f,
                                                       Color);
            DeRailGame.Instance.SpriteBatch.End();
        }

        #endregion
    }
}
