// Stand-in for the Unity engine's rendering types (Camera, textures, compute shaders, materials,
// Graphics, GL, renderers, meshes, lights). No renderer is rebuilt: every draw call draws nothing,
// and Camera.Render and Graphics.Blit only clear their target's pixels, as a camera with nothing
// in view does.
// What scripts store in them (texture offsets, UVs, intensities) is kept as plain state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
        public RenderTexture targetTexture;

        /// <summary>
        /// Worked only from Screen, so 1024 by 768 gives 1.333. A targetTexture does not change it,
        /// unlike Unity's camera, and a zero height gives 1.
        /// </summary>
        public float aspect => Screen.height > 0 ? Screen.width / (float)Screen.height : 1f;

        /// <summary>The player's setting is the forward path.</summary>
        public RenderingPath actualRenderingPath => renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");

        public void Render() => targetTexture?.Clear();
    }

    public class Texture : Object
    {
        protected Texture(int width, int height) { this.width = width; this.height = height; }

        public int width { get; }
        public int height { get; }
    }

    /// <summary>A blank placeholder of the given size.</summary>
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height) { }
    }

    public enum RenderTextureFormat { ARGB32, ARGBFloat }

    public enum RenderTextureReadWrite { Default, Linear }

    public sealed class RenderTexture : Texture
    {
        public bool enableRandomWrite;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : base(width, height) { }

        private int[] pixels;

        internal void Clear()
        {
            if (pixels == null) pixels = new int[width * height];
            else Array.Clear(pixels);
        }

        public bool Create() => true;
        public void Release() => pixels = null;
        public void DiscardContents() { }

        private static readonly List<RenderTexture> pool = new List<RenderTexture>();

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) =>
            GetTemporary(width, height, depthBuffer, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);

        /// <summary>A released texture of that size from the pool, else a new one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            // A pooled texture is reused when its width and height match, whatever its depth,
            // format or read-write setting; Unity also matches on those.
            RenderTexture temp = pool.Find(t => t.width == width && t.height == height);
            if (temp == null) return new RenderTexture(width, height, depthBuffer, format, readWrite);
            pool.Remove(temp);
            return temp;
        }

        public static void ReleaseTemporary(RenderTexture temp) => pool.Add(temp);
    }

    public sealed class ComputeShader : Object
    {
        private readonly List<string> kernels = new List<string>();

        /// <summary>
        /// An unknown name is added and given the next index, so this never fails. Unity reports a
        /// kernel that the shader lacks as not found.
        /// </summary>
        public int FindKernel(string name)
        {
            if (!kernels.Contains(name)) kernels.Add(name);
            return kernels.IndexOf(name);
        }

        public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z)
        {
            // Fixed at 8, 8, 1 for every kernel, instead of the sizes the shader declares as in
            // Unity.
            x = 8;
            y = 8;
            z = 1;
        }

        public void SetTexture(int kernelIndex, string name, Texture texture) { }
        public void SetFloat(string name, float value) { }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public void SetFloat(string name, float value) { }

        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;

        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero;
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => dest?.Clear();
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) => dest?.Clear();
        public static void SetRenderTarget(RenderTexture rt) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SkinnedMeshRenderer : Renderer { }

    public sealed class Mesh : Object
    {
        private Vector2[] _uv = new Vector2[0];

        /// <summary>A copy, as in Unity: the script writes it back to change the mesh.</summary>
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])value.Clone(); }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh = new Mesh();
    }

    public sealed class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public sealed class GUIStyle { }
}
