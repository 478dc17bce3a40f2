using System;
using Microsoft.Xna.Framework;
using DeRail_2D.Utils.Collections;

namespace DeRail_2D.Components.Physics
{
    public class Physics
    {
        /// <summary>
        /// A game-tuned value, larger than real Earth gravity.
        /// </summary>
        public static float gravity = 30f;                                              //m/s^2
        public static float sealevelTemperature = 288.15f;                              //kelvin
        public static float sealevelAirPressure = 101325f;                              //N/m^2
        public static float temperatureLapseRate = -0.0065f;                            //k/m
        public static float universalGasConstant = 8.31447f;
        public static float molarMassOfDryAir = 0.0289644f;
        public static float friction = 0.5f;

        /// <summary>
        /// Gives a object resting on earth's surface a constant downward force based on gravity.
        /// </summary>
        /// <param name="mass">The objects mass.</param>
        /// <returns>The calculated downward force. Units=N Coordinates=world</returns>
        public static Vector3 GravityForce(float mass)
        {
            // Vector3.Down is (0, -1, 0), so mass 2 gives (0, -60, 0).
            Vector3 returnForce = Vector3.Down * gravity;
            returnForce *= mass;
            return returnForce;
        }

        /// <summary>
        /// Gives a object resting on earth's surface a constant downward force based on gravity.
        /// </summary>
        /// <param name="mass">The objects mass.</param>
        /// <returns>The calculated downward force. Units=N Coordinates=world</returns>
        public static Vector2 GravityForce2D(float mass)
        {
            // Positive Y here means down, as in screen space; mass 2 gives (0, 60).
            Vector2 returnForce = new Vector2(0, gravity);
            returnForce *= mass;
            return returnForce;
        }

        /// <summary>
        /// Calculates the temperature of the air at a point in space.
        /// </summary>
        /// <param name="position">The world position of the air space.</param>
        /// <returns>The air temperature. Units=kelvin Coordinates=world</returns>
        public static float AirTemp(Vector3 position)
        {
            // Starts from the sea-level temperature and falls 0.0065 K per unit of height; at Y =
            // 1000 this gives 281.65.
            float returnTemp = sealevelTemperature;
            returnTemp += temperatureLapseRate * position.Y;

            return returnTemp;
        }

        /// <summary>
        /// Calculates the absolute air pressure at a point in space using Barometric Forumlas.
        /// </summary>
        /// <param name="position">The world position of the air space.</param>
        /// <returns>The absolute air pressure. Units=N/m^2 Coordinates=World</returns>
        public static float AirPressure(Vector3 position)
        {
            float returnPressure = 0.0f;

            // Barometric formula with lapse rate; the exponent is about 16.2 because gravity is
            // 30, not 9.8.
            returnPressure = sealevelAirPressure * (float)Math.Pow(
                (1 + temperatureLapseRate * position.Y / sealevelTemperature),
                gravity * molarMassOfDryAir / (-universalGasConstant * temperatureLapseRate));

            return returnPressure;
        }

        /// <summary>
        /// Calculates the absolute air density at a point in space.
        /// </summary>
        /// <param name="position">The world position of the air space.</param>
        /// <returns>The air density. Units=g/m^3 Coordinates=World</returns>
        public static float AirDensity(Vector3 position)
        {
            float returnDensity = 0.0f;

            returnDensity = (AirPressure(position) * molarMassOfDryAir) / (universalGasConstant * AirTemp(position));

            // Scales the density by a fixed divisor.
            return returnDensity/515.3788f;             //NOTE: To units/m^3
        }

        public static Vector3 CalcAcceleration(Vector3 forces, float mass)
        {
            Vector3 newAcceleration = Vector3.Zero;

            // Zero mass divides to infinity or NaN components.
            newAcceleration = forces / mass;

            return newAcceleration;
        }

        public static Vector2 CalcAcceleration(Vector2 forces, float mass)
        {
            Vector2 newAcceleration = Vector2.Zero;

            newAcceleration = forces / mass;

            return newAcceleration;
        }

        public static Vector2 CalcVelocity(Vector2 velocity, Vector2 acceleration)
        {
            Vector2 newVelocity = Vector2.Zero;

            // Adds the acceleration without any time scaling.
            newVelocity = velocity + acceleration;

            return newVelocity;
        }

        public static Vector3 CalcVelocity(Vector3 velocity, Vector3 acceleration, float mass, float t)
        {
            Vector3 newVelocity = Vector3.Zero;

            //Reg(t) = v(o) + t * (f / m)
            newVelocity = velocity + (acceleration * t);

            return newVelocity;
        }
    }
}
