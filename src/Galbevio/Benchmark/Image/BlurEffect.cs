/*
 * Base for blur effects. The constructor keeps the source texture and gets a result RenderTexture
 * from the subclass. Run does the blur, GrabResult copies the result into a caller's texture, and
 * Destroy releases it.
 */
using UnityEngine;

namespace Galbevio.Benchmark.Image
{
    public abstract class BlurEffect
    {
        protected Texture texture;
        protected RenderTexture blurTexture;

        public BlurEffect(Texture texture)
        {
            this.texture = texture;
            // CreateTexture runs before the subclass constructor body, so it can rely only on
            // texture and base fields.
            this.blurTexture = CreateTexture(false);
        }

        public void Destroy()
        {
            if (blurTexture != null)
            {
                blurTexture.Release();
                blurTexture = null;
            }
        }

        protected abstract RenderTexture CreateTexture(bool temporary);

        public abstract bool Run();

        public void GrabResult(RenderTexture resultOut)
        {
            if(blurTexture != null)
            {
                resultOut.DiscardContents();
                Graphics.Blit(blurTexture, resultOut);
            }
        }
    }
}
