/*
 * Computes a camera view and an orthographic projection for a 2D view rectangle placed at
 * Position. The three getters recompute lazily, at most once per frame. Each compares
 * PerformanceTracker.CurrentFrame with the frame stamped by the last UpdateInternals. Changes to
 * Position or View later in the same frame are not seen until the frame counter moves on.
 */
using Microsoft.Xna.Framework;

namespace DeRail_2D.Components
{
    public class DeRailViewPort
    {
        private Rectangle transformedView;
        private Vector3 camPos = Vector3.Zero;
        private Matrix viewMatrix;
        private Matrix projectionMatrix;

        /// <summary>
        /// Frame number at which the cached rectangle and matrices were last rebuilt. It starts at
        /// 0.
        /// </summary>
        private uint lastFrame = 0;

        public Rectangle TransformedView
        {
            get 
            {
                if (PerformanceTracker.CurrentFrame != lastFrame)
                    UpdateInternals();
                return transformedView; 
            }
        }

        public Matrix ViewMatrix
        {
            get 
            {
                if (PerformanceTracker.CurrentFrame != lastFrame)
                    UpdateInternals();
                return viewMatrix; 
            }
        }
        public Matrix ProjectionMatrix
        {
            get 
            {
                if (PerformanceTracker.CurrentFrame != lastFrame)
                    UpdateInternals();
                return projectionMatrix; 
            }
        }

        public Vector2 Position;
        public Rectangle View;

        public DeRailViewPort()
        {
        }

        /// <summary>
        /// The cache is only valid while lastFrame matches the current frame, which is why the
        /// stamp is set last.
        /// </summary>
        protected virtual void UpdateInternals()
        {
            transformedView = View;
            transformedView.X = (int)(this.Position.X);
            transformedView.Y = (int)(this.Position.Y);

            this.camPos.X = transformedView.X + transformedView.Width * 0.5f;
            // Flips Y against a fixed 720 height so top-down screen coordinates become Y-up world
            // coordinates. For example, Position.Y 0 with Height 720 gives 720 − (0 + 360) = 360.
            this.camPos.Y = 720f - (transformedView.Y + transformedView.Height * 0.5f);
            camPos.Z = 0.5f;

            viewMatrix = Matrix.CreateLookAt(camPos, camPos + Vector3.Forward, Vector3.Up);
            // The camera sits at Z 0.5 looking down −Z, so the 0 to 1 depth range covers Z from
            // 0.5 to −0.5.
            projectionMatrix = Matrix.CreateOrthographic(View.Width, View.Height, 0f, 1f);

            lastFrame = PerformanceTracker.CurrentFrame;
        }
    }
}
