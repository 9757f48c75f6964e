// Stand-in for the Unity engine (not Unity): renderers, materials, textures and cameras keep the
// state the scripts set; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Material() { }
        /// <summary>
        /// Only the colour and main texture are copied here; Unity's copy constructor copies the
        /// shader and every property.
        /// </summary>
        public Material(Material Source) { color = Source.color; mainTexture = Source.mainTexture; }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        Color[] Pixels;

        public Texture2D(int Width, int Height)
        {
            width = Width;
            height = Height;
            Pixels = new Color[Width * Height];
        }

        public void SetPixels(Color[] Colors)
        {
            if (Colors.Length != width * height)
                throw new ArgumentException("SetPixels needs " + width * height + " colours, got " + Colors.Length + ".");
            Pixels = (Color[])Colors.Clone();
        }

        /// <summary>
        /// Apply does nothing here; in Unity it uploads the set pixels to the graphics card.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial = new Material();
        Material Own;

        /// <summary>This renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get { return Own ?? (Own = new Material(sharedMaterial)); }
        }

        internal override void OnCloned() { Own = null; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        Vector3[] Positions = new Vector3[2];
        public Color endColor = Color.white;
        public float widthMultiplier = 1;

        public void SetPositions(Vector3[] NewPositions) { Positions = (Vector3[])NewPositions.Clone(); }
        public Vector3 GetPosition(int Index) { return Positions[Index]; }

        internal override void OnCloned()
        {
            base.OnCloned();
            Positions = (Vector3[])Positions.Clone();
        }
    }

    public class Camera : Behaviour
    {
    }
}
