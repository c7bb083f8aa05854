/*
 * Stand-in for the engine's Vector2: two float fields, formatted as (x, y) in invariant culture
 * with the format given to each component.
 */
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2 : IFormattable
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString() => ToString("F2", CultureInfo.InvariantCulture);

        public string ToString(string format, IFormatProvider formatProvider) =>
            "(" + x.ToString(format, CultureInfo.InvariantCulture) + ", " +
            y.ToString(format, CultureInfo.InvariantCulture) + ")";
    }
}
