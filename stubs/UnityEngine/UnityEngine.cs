// Stand-in for the Unity engine, which is not rebuilt here. It holds only the value types that
// GameKernel.Document uses, each with only the constructor Document calls, keeping its arguments
// in public fields.
namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2( float x, float y )
        {
            this.x = x; this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3( float x, float y, float z )
        {
            this.x = x; this.y = y; this.z = z;
        }
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4( float x, float y, float z, float w )
        {
            this.x = x; this.y = y; this.z = z; this.w = w;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect( float x, float y, float width, float height )
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds( Vector3 center, Vector3 size )
        {
            this.center = center; this.size = size;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color( float r, float g, float b, float a )
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32( byte r, byte g, byte b, byte a )
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }
    }

    public class Font
    {
    }

    public struct Resolution
    {
    }
}
