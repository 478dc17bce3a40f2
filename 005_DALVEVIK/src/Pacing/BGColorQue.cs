/*
 * Pacing entry that changes the current game state's background colour when it executes. The
 * constructor parses a comma-separated string into a colour and an operation. Execute applies them
 * to a state that implements IHasBGColor by adding, subtracting or replacing the channels; any
 * other state is left unchanged.
 */
using System;
using DeRail_2D.Components.GameStates;
using Microsoft.Xna.Framework;
using DALVEVIK.Interfaces;


namespace DALVEVIK.Pacing
{
    public class BGColorQue : PaceQue
    {
        public enum BGColorFunction { Set, Add, Subtract }

        public Color            Color = Color.Transparent;
        public BGColorFunction  Function = BGColorFunction.Add;

        public BGColorQue(float timing, string parameters) : base(timing)
        {
            // "255,0,127,90,set"
            // set our color values
            string[] colors = parameters.Split(',');
            int r = 0;
            int g = 0;
            int b = 0;
            int a = 0;

            // With fewer than four parts the colour stays Transparent; int.Parse throws on a part
            // that is not a number.
            if (colors.Length >= 4)
            {
                r = int.Parse(colors[0]);
                g = int.Parse(colors[1]);
                b = int.Parse(colors[2]);
                a = int.Parse(colors[3]);

                Color = new Color(r, g, b, a);
            }

            // this represents what we should do with the color when we execute our command
            if (colors.Length == 5)
            {
                // Example: "255,0,127,90,set" gives Color (255,0,127,90) with Set; an unrecognised
                // fifth word falls back to Add.
                switch (colors[4])
                {
                    case "add":
                        Function = BGColorFunction.Add;
                        break;
                    case "sub":
                        Function = BGColorFunction.Subtract;
                        break;
                    case "set":
                        Function = BGColorFunction.Set;
                        break;
                    default:
                        Function = BGColorFunction.Add;
                        break;
                }
            }
            else
            {
                // Any part count other than five selects Set, so "10,10,10,0" replaces the
                // background instead of adding to it, and the Add default on the field never
                // survives construction.
                Function = BGColorFunction.Set;
            }
        }

        public override void Execute()
        {
            if (GameState.Current is IHasBGColor)
            {
                // Color is a struct, so this is a copy; the changes only take effect through the
                // write-back after the switch.
                Color bgColor = (GameState.Current as IHasBGColor).BGColor;

                switch (Function)
                {
                    case BGColorFunction.Add:
                        bgColor.R += Color.R;
                        bgColor.G += Color.G;
                        bgColor.B += Color.B;
                        bgColor.A += Color.A;
                        break;
                    case BGColorFunction.Set: 
                        bgColor = Color;
                        break;
                    case BGColorFunction.Subtract:
                        bgColor.R -= Color.R;
                        bgColor.G -= Color.G;
                        bgColor.B -= Color.B;
                        bgColor.A -= Color.A;
                        break;
                }

                (GameState.Current as IHasBGColor).BGColor = bgColor;
            }
        }
    }
}
