// Stand-in for Unity's value types and maths: Color, ColorUtility, Vector2, Vector3, Rect, Bounds, Plane,
// Mathf, Random and GeometryUtility's frustum test (real maths).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Numbered lines here all belong to stub types, so comments go only where the stub differs
    /// from Unity.
    /// </summary>
    [Serializable]
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new(1, 1, 1, 1);
        public static Color clear => new(0, 0, 0, 0);

        public static Color operator *(Color x, Color y) => new(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);

        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class ColorUtility
    {
        /// <summary>#RGB, #RGBA, #RRGGBB or #RRGGBBAA.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0, 0, 0, 1);
            // A string without a leading # fails here, unlike Unity, which also accepts colour
            // names such as red or cyan.
            if (htmlString is null || !htmlString.StartsWith("#")) return false;
            string hex = htmlString.Substring(1);
            if (hex.Length is 3 or 4) hex = string.Concat(System.Linq.Enumerable.Select(hex, c => new string(c, 2)));
            if (hex.Length is not (6 or 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value)) return false;
            if (hex.Length == 6) value = value << 8 | 0xFF;
            color = new Color((value >> 24 & 0xFF) / 255f, (value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f);
            return true;
        }
    }

    [Serializable]
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator *(Vector2 v, float d) => new(v.x * d, v.y * d);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);

        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    [Serializable]
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 v, float d) => new(v.x * d, v.y * d, v.z * d);
        public static Vector3 operator /(Vector3 v, float d) => new(v.x / d, v.y / d, v.z / d);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    [Serializable]
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;

        /// <summary>The left and bottom edges are inside, the right and top ones are not.</summary>
        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 normal, Vector3 point)
        {
            float length = MathF.Sqrt(normal.x * normal.x + normal.y * normal.y + normal.z * normal.z);
            // A zero normal divides by zero here and leaves NaN components, unlike Unity, whose
            // normalisation turns a near-zero vector into zero.
            this.normal = normal / length;
            distance = -(this.normal.x * point.x + this.normal.y * point.y + this.normal.z * point.z);
        }

        public float GetDistanceToPoint(Vector3 p) => normal.x * p.x + normal.y * p.y + normal.z * p.z + distance;
    }

    public static class GeometryUtility
    {
        /// <summary>Left, right, bottom, top, near and far planes, normals pointing inwards. The camera looks along +z.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            // Only the camera's position is read, and its rotation is ignored, unlike Unity, which
            // builds the planes from the camera's full view and projection.
            Vector3 eye = camera.transform.position;
            float tanY = MathF.Tan(camera.fieldOfView * MathF.PI / 360f);
            float tanX = tanY * camera.aspect;
            return new[]
            {
                new Plane(new Vector3(1, 0, tanX), eye),
                new Plane(new Vector3(-1, 0, tanX), eye),
                new Plane(new Vector3(0, 1, tanY), eye),
                new Plane(new Vector3(0, -1, tanY), eye),
                new Plane(new Vector3(0, 0, 1), eye + new Vector3(0, 0, camera.nearClipPlane)),
                new Plane(new Vector3(0, 0, -1), eye + new Vector3(0, 0, camera.farClipPlane)),
            };
        }

        /// <summary>False only when the box lies wholly behind one plane.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                float reach = Math.Abs(n.x) * bounds.extents.x + Math.Abs(n.y) * bounds.extents.y + Math.Abs(n.z) * bounds.extents.z;
                if (plane.GetDistanceToPoint(bounds.center) + reach < 0) return false;
            }
            return true;
        }
    }

    public static class Mathf
    {
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Random
    {
        private static int state = Environment.TickCount;
        private static System.Random generator = new(state);

        public static int seed
        {
            get => state;
            set => InitState(value);
        }

        public static void InitState(int seed)
        {
            state = seed;
            generator = new System.Random(seed);
        }

        /// <summary>
        /// NextDouble never returns 1, unlike Unity's Random.value, whose range includes 1.0.
        /// </summary>
        public static float value => (float)generator.NextDouble();

        /// <summary>The maximum is excluded, unless it is not above the minimum.</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive);

    }
}
