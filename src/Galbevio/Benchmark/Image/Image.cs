/*
 * Runs two GPU image effects, a separable blur and a fish-eye distortion, each either as
 * compute-shader dispatches or as material blits. Each constructor sets up a persistent result
 * texture the size of the source, and each Run call renders into it, returning false without
 * rendering when the shader or material or the source texture is null. Blur runs read the previous
 * blur result after the first call, so repeated calls blur further. Fish-eye runs always read the
 * original texture. GrabResult copies the fish-eye result out, and Destroy releases it.
 */
using UnityEngine;

namespace Galbevio.Benchmark.Image
{
    public class BlurEffectCompute : BlurEffect
    {
        /// <summary>
        /// The kernel names depend on the GPU: a device name containing "Tegra" wins over "Adreno",
        /// and any other device gets the generic kernels. Group counts round up so partial tiles
        /// are covered; for example, a width of 1001 with 8-thread groups gives ceil(125.125) = 126
        /// groups.
        /// </summary>
        public BlurEffectCompute(ComputeShader shader, Texture texture) : base(texture)
        {
            this.shader = shader;
            if (texture != null)
            {
                // Compute kernels can only write to a random-write texture, and the flag must be
                // set before Create.
                blurTexture.enableRandomWrite = true;
                blurTexture.Create();
                var isTegra = SystemInfo.graphicsDeviceName.Contains("Tegra");
                var isAdreno = SystemInfo.graphicsDeviceName.Contains("Adreno");
                if (isTegra)
                {
                    horzBlurKernel = shader.FindKernel("CSHorzBlurTegra");
                    vertBlurKernel = shader.FindKernel("CSVertBlurTegra");
                }
                else if (isAdreno)
                {
                    horzBlurKernel = shader.FindKernel("CSHorzBlurAdreno");
                    vertBlurKernel = shader.FindKernel("CSVertBlurAdreno");
                }
                else
                {
                    horzBlurKernel = shader.FindKernel("CSHorzBlur");
                    vertBlurKernel = shader.FindKernel("CSVertBlur");
                }

                shader.GetKernelThreadGroupSizes(horzBlurKernel, out var groupSizeX, out var groupSizeY, out _);
                horzThreadGroup[0] = Mathf.CeilToInt(texture.width / (float)groupSizeX);
                horzThreadGroup[1] = Mathf.CeilToInt(texture.height / (float)groupSizeY);
                shader.GetKernelThreadGroupSizes(vertBlurKernel, out groupSizeX, out groupSizeY, out _);
                vertThreadGroup[0] = Mathf.CeilToInt(texture.width / (float)groupSizeX);
                vertThreadGroup[1] = Mathf.CeilToInt(texture.height / (float)groupSizeY);
            }
        }

        /// <summary>
        /// Uses a float format where the platform supports it, otherwise 8-bit ARGB, in linear
        /// space. A temporary request comes from Unity's pool and must go back through
        /// ReleaseTemporary; otherwise a new texture is made. With no source texture it returns
        /// null.
        /// </summary>
        protected override RenderTexture CreateTexture(bool temporary)
        {
            RenderTexture result = null;
            if (texture != null)
            {
                var format = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBFloat)
                    ? RenderTextureFormat.ARGBFloat
                    : RenderTextureFormat.ARGB32;
                if (temporary)
                    result = RenderTexture.GetTemporary(texture.width, texture.height, 0, format,
                        RenderTextureReadWrite.Linear);
                else
                    result = new RenderTexture(texture.width, texture.height, 0, format,
                        RenderTextureReadWrite.Linear);
            }

            return result;
        }

        /// <summary>
        /// Runs a horizontal pass into a pooled scratch texture, then a vertical pass back into
        /// blurTexture. The first call reads the source, and later calls read blurTexture, so each
        /// call adds one more blur step.
        /// </summary>
        public override bool Run()
        {
            var success = false;
            if (shader != null && texture != null)
            {
                var temporary = CreateTexture(true);
                // The scratch texture is the horizontal kernel's output, so it also needs random
                // write before Create.
                temporary.enableRandomWrite = true;
                temporary.Create();
                shader.SetTexture(horzBlurKernel, "Source", iterations > 0 ? blurTexture : texture);
                shader.SetTexture(horzBlurKernel, "Result", temporary);
                shader.Dispatch(horzBlurKernel, horzThreadGroup[0], horzThreadGroup[1], 1);
                shader.SetTexture(vertBlurKernel, "Source", temporary);
                shader.SetTexture(vertBlurKernel, "Result", blurTexture);
                shader.Dispatch(vertBlurKernel, vertThreadGroup[0], vertThreadGroup[1], 1);
                RenderTexture.ReleaseTemporary(temporary);
                temporary = null;
                // Only counts runs that dispatched, so a failed call leaves the next source choice
                // unchanged.
                iterations++;
                success = true;
            }

            return success;
        }

        private ComputeShader shader;

        /// <summary>
        /// Zero until the first successful Run; above zero, Run blurs blurTexture again instead of
        /// the source.
        /// </summary>
        private int iterations;

        private int horzBlurKernel = -1;

        private int vertBlurKernel = -1;

        /// <summary>
        /// Group counts for X and Y, kept at 1 when there is no texture.
        /// </summary>
        private int[] horzThreadGroup = new int[2]
        {
            1, 1
        };

        private int[] vertThreadGroup = new int[2]
        {
            1, 1
        };
    }

    public class BlurEffectFragment : BlurEffect
    {
        public BlurEffectFragment(Material mat, Texture texture) : base(texture)
        {
            this.mat = mat;
            if (blurTexture != null)
            {
                blurTexture.enableRandomWrite = false;
                blurTexture.Create();
            }
        }

        protected override RenderTexture CreateTexture(bool temporary)
        {
            RenderTexture result = null;
            if (texture != null)
            {
                if (temporary)
                    result = RenderTexture.GetTemporary(texture.width, texture.height, 0);
                else
                    result = new RenderTexture(texture.width, texture.height, 0);
            }

            return result;
        }

        /// <summary>
        /// Material pass 0 writes to a pooled texture and pass 1 writes back into blurTexture, so
        /// the material must provide both passes in that order.
        /// </summary>
        public override bool Run()
        {
            var success = false;
            if (mat != null && texture != null)
            {
                var renderTexture = CreateTexture(true);
                renderTexture.Create();
                Graphics.Blit(iterations > 0 ? blurTexture : texture, renderTexture, mat, 0);
                // Discarding comes after the first blit, because on later calls that blit reads
                // blurTexture; dropping its contents earlier would lose the blur input.
                blurTexture.DiscardContents();
                Graphics.Blit(renderTexture, blurTexture, mat, 1);
                RenderTexture.ReleaseTemporary(renderTexture);
                renderTexture = null;
                iterations++;
                success = true;
            }

            return success;
        }

        private Material mat;

        private int iterations;
    }

    public abstract class FishEyeEffect
    {
        /// <summary>
        /// The base constructor calls the virtual CreateTexture before the subclass constructor
        /// body runs, so an override may only use the texture field. A null texture leaves
        /// fishEyeTexture null.
        /// </summary>
        public FishEyeEffect(Texture texture)
        {
            this.texture = texture;
            fishEyeTexture = CreateTexture(false);
        }

        public float Radius
        {
            get => radius;
            set => radius = value;
        }

        public float Factor
        {
            get => factor;
            set => factor = value;
        }

        protected abstract RenderTexture CreateTexture(bool temporary);

        public abstract bool Run();

        /// <summary>
        /// Setting the field to null makes a second Destroy, and any later GrabResult, do nothing.
        /// </summary>
        public void Destroy()
        {
            if (fishEyeTexture != null)
            {
                fishEyeTexture.Release();
                fishEyeTexture = null;
            }
        }

        /// <summary>
        /// A plain blit with no material, so it copies the current result, scaled to resultOut's
        /// size if that differs; resultOut must not be null while a result exists.
        /// </summary>
        public void GrabResult(RenderTexture resultOut)
        {
            if (fishEyeTexture != null)
            {
                resultOut.DiscardContents();
                Graphics.Blit(fishEyeTexture, resultOut);
            }
        }

        protected Texture texture;

        protected RenderTexture fishEyeTexture;

        /// <summary>
        /// Both default to 1 and are read on each Run, so changes take effect on the next call.
        /// </summary>
        protected float radius = 1f;

        protected float factor = 1f;
    }

    public class FishEyeEffectCompute : FishEyeEffect
    {
        /// <summary>
        /// The kernel is chosen by the first name match in the order Tegra, Mali, Adreno, PowerVR,
        /// with CSMainOther as the fallback.
        /// </summary>
        public FishEyeEffectCompute(ComputeShader shader, Texture texture) : base(texture)
        {
            this.shader = shader;
            if (texture != null)
            {
                fishEyeTexture.enableRandomWrite = true;
                fishEyeTexture.Create();
                var isTegra = SystemInfo.graphicsDeviceName.Contains("Tegra");
                var isMali = SystemInfo.graphicsDeviceName.Contains("Mali");
                var isAdreno = SystemInfo.graphicsDeviceName.Contains("Adreno");
                var isPowerVR = SystemInfo.graphicsDeviceName.Contains("PowerVR");
                if (isTegra)
                    fishEyeKernel = shader.FindKernel("CSMainTegra");
                else if (isMali)
                    fishEyeKernel = shader.FindKernel("CSMainMali");
                else if (isAdreno)
                    fishEyeKernel = shader.FindKernel("CSMainAdreno");
                else if (isPowerVR)
                    fishEyeKernel = shader.FindKernel("CSMainPowerVR");
                else
                    fishEyeKernel = shader.FindKernel("CSMainOther");

                shader.GetKernelThreadGroupSizes(fishEyeKernel, out var groupSizeX, out var groupSizeY, out _);
                threadsX = Mathf.CeilToInt(texture.width / (float)groupSizeX);
                threadsY = Mathf.CeilToInt(texture.height / (float)groupSizeY);
                // Only the shorter axis is scaled down, so the effect stays circular. For example,
                // 1920×1080 gives scaleY = 0.5625 with scaleX left at 1, and a square image keeps
                // both at 1.
                if (texture.width > texture.height)
                    scaleY = texture.height / (float)texture.width;
                else
                    scaleX = texture.width / (float)texture.height;
            }
        }
        
        protected override RenderTexture CreateTexture(bool temporary)
        {
            RenderTexture result = null;
            if (texture != null)
            {
                var format = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBFloat)
                    ? RenderTextureFormat.ARGBFloat
                    : RenderTextureFormat.ARGB32;
                if (temporary)
                    result = RenderTexture.GetTemporary(texture.width, texture.height, 0, format,
                        RenderTextureReadWrite.Linear);
                else
                    result = new RenderTexture(texture.width, texture.height, 0, format,
                        RenderTextureReadWrite.Linear);
            }

            return result;
        }

        /// <summary>
        /// Every call reads the original texture and overwrites fishEyeTexture, so repeated runs
        /// give the same image for the same Radius and Factor.
        /// </summary>
        public override bool Run()
        {
            var success = false;
            if (shader != null && texture != null)
            {
                shader.SetTexture(fishEyeKernel, "Source", texture);
                // SetFloat sets the values for the whole shader, not per kernel, so they are set
                // again before each dispatch.
                shader.SetFloat("ScaleX", scaleX);
                shader.SetFloat("ScaleY", scaleY);
                shader.SetFloat("Radius", Radius);
                shader.SetFloat("Factor", Factor);
                shader.SetTexture(fishEyeKernel, "Result", fishEyeTexture);
                shader.Dispatch(fishEyeKernel, threadsX, threadsY, 1);
                success = true;
            }

            return success;
        }

        private ComputeShader shader;

        private float scaleX = 1f;

        private float scaleY = 1f;

        private int fishEyeKernel = -1;

        /// <summary>
        /// These hold thread-group counts, not thread counts: the width and height divided by the
        /// kernel's group size, rounded up.
        /// </summary>
        private int threadsX = 1;

        private int threadsY = 1;
    }

    public class FishEyeEffectFragment : FishEyeEffect
    {
        public FishEyeEffectFragment(Material mat, Texture texture) : base(texture)
        {
            this.mat = mat;
            if (texture != null)
            {
                fishEyeTexture.enableRandomWrite = false;
                fishEyeTexture.Create();
            }
        }

        protected override RenderTexture CreateTexture(bool temporary)
        {
            RenderTexture result = null;
            if (texture != null)
            {
                if (temporary)
                    result = RenderTexture.GetTemporary(texture.width, texture.height, 0);
                else
                    result = new RenderTexture(texture.width, texture.height, 0);
            }

            return result;
        }

        public override bool Run()
        {
            var success = false;
            if (mat != null && texture != null)
            {
                // The whole target is redrawn, so its old contents need not be kept before the
                // blit.
                fishEyeTexture.DiscardContents();
                mat.SetFloat("Radius", radius);
                mat.SetFloat("Factor", factor);
                Graphics.Blit(texture, fishEyeTexture, mat);
                success = true;
            }

            return success;
        }

        private Material mat;
    }
}
