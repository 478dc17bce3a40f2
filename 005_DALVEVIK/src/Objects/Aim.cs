/*
 * Places a crosshair on a half-circle above the current Cat, steered by the right thumbstick of a
 * connected gamepad. AimParams holds a distance and a turning speed, read once from a settings
 * file into the static Params and shared by every later Aim. Each update clamps a target angle to
 * 0..π and moves the current angle toward it by at most Speed radians. It then places the
 * crosshair Distance pixels from Cat.Current at that angle, subtracting the sine term from Y so
 * the arc sits above the cat on screen. getDirection gives the unit vector from the cat to the
 * crosshair, and drawing is skipped while the cat climbs.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Sprites;
using Sprites.Objects;
using DeRailInput;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects;
using DeRail_2D.Utils.Settings;

namespace DALVEVIK.Objects
{
    public class AimParams
    {
        /// <summary>
        /// Speed is the most the angle changes per UpdateLogic call; it is not scaled by deltaTime.
        /// </summary>
        public float Distance = 50, Speed = 0.5f;
    }
    public class Aim : AnimatedObject
    {
        public float Distance { get; set; }
        public float Speed { get; set; }
        float angle=0;
        public static AimParams Params;
        public float Angle { get { return angle; } }
        float targetAngle = 0;
        float Ypivot = 0;
        float PI = (float)Math.PI;

        public static Aim Current;

        public Aim(Cat cat)
            : base(new Vector2(640, 600), SpriteManager.Instance.GetSprite("crosshair"), "Idle")
        {
            // Current always points at the most recently constructed Aim.
            Current = this;
            Ypivot = -1;
            Distance = 50;
            Speed = 0.1f;
            BoundingRectangle = new Rectangle(0,0,32,32);
            // The file is read only while Params is null, so later Aims reuse the loaded values;
            // if loading returns null, the 50 and 0.1 set above stay.
            if (Params == null)
            {
                Params = (AimParams)ObjectAnalyzer.FillObjectWithSettings(typeof(AimParams), "Content/Params/aim.txt");
            }
            if (Params != null)
            {
                Distance = Params.Distance;
                Speed = Params.Speed;
            }
            // 16,16 is half of the 32x32 bounding size set above.
            Sprite.Offset = new Vector2(16, 16);
        }
        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            GameState.Current.GetDrawManager("BasicDrawManager").Subscribe(this);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
            UpdateNode();
            
        }
        public override void UpdateLogic(float deltaTime)
        {
            // Keeps angle inside 0..π before it is eased toward the target.
            angle = MathHelper.Clamp(angle, 0, PI);

            if (InputHelper.Instance.GPState[(int)InputHelper.Instance.PlayerIndex].IsConnected)
            {
                // A centred stick leaves targetAngle unchanged, so the crosshair keeps its last
                // aim.
                if (InputHelper.Instance.GPState[(int)InputHelper.Instance.PlayerIndex].ThumbSticks.Right.Y != 0 || InputHelper.Instance.GPState[(int)InputHelper.Instance.PlayerIndex].ThumbSticks.Right.X != 0)
                {
                    if (InputHelper.Instance.GPState[(int)InputHelper.Instance.PlayerIndex].ThumbSticks.Right.Y > 0)
                    {
                        targetAngle = (float)Math.Atan2(InputHelper.Instance.GPState[(int)InputHelper.Instance.PlayerIndex].ThumbSticks.Right.Y, InputHelper.Instance.GPState[(int)InputHelper.Instance.PlayerIndex].ThumbSticks.Right.X);
                    }
                    else
                    {
                        // Stick at or below centre: Atan2(0, x) gives 0 for x >= 0 and π for x <
                        // 0, pinning the aim to the right or left end of the arc.
                        targetAngle = (float)Math.Atan2(0, InputHelper.Instance.GPState[(int)InputHelper.Instance.PlayerIndex].ThumbSticks.Right.X);
                    }
                }
            }
            targetAngle = MathHelper.Clamp(targetAngle, 0, PI);
            // Example: angle 1.0, target 0.95, Speed 0.1; 1.0 - 0.1 falls below the target, so
            // angle snaps to 0.95 instead of overshooting.
            if (angle > targetAngle)
            {
                if (angle - Speed < targetAngle)
                {
                    angle = targetAngle;
                }
                else
                    angle -= Speed;
            }
            else if (angle < targetAngle)
            {
                if (angle + Speed > targetAngle)
                {
                    angle = targetAngle;
                }
                else
                    angle += Speed;
            }
            // coseno del angulo + posición del objeto + distancia
            Position = new Vector2((float)(Cat.Current.Position.X + Distance * Math.Cos(angle)), (float)(Cat.Current.Position.Y - Distance * Math.Sin(angle)));
        }
        public override void EndUpdate()
        {
            base.EndUpdate();
        }

        public Vector2 getDirection()
        {
            Vector2 dir = Position - Cat.Current.Position;
            dir.Normalize();
            return dir;
        }

        public override void Draw(float deltaTime)
        {
            // Only drawing is skipped while climbing; UpdateLogic still moves the crosshair.
            if (Cat.Current.Climbing)
            {
                return;
            }
            base.Draw(deltaTime);
        }
    }
}
