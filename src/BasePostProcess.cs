using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Elvivex.PostProcess
{
    /// <summary>
    /// BasePostProcess, subclass adds custom effect to the scene. This component class implements IDisposable.
    /// </summary>
    public abstract class BasePostProcess : IDisposable
    {
        /// <summary>
        /// Name of this component.
        /// </summary>
        private string name;
        /// <summary>
        /// Reference to the PostProcessEngine
        /// </summary>
        protected PostProcessEngine postProcessEngine;
        /// <summary>
        /// Main effect shader.
        /// </summary>
        protected Effect effectShader;
        /// <summary>
        /// Tell whether a subclass is Disposed.
        /// </summary>
        protected bool disposed;

        /// <summary>
        /// Apply the PostProcess effect to the render target.
        /// </summary>
        /// <param name="processedTexture">Texture to be applied to the post process effect.</param>
        /// <param name="targetRenderTarget">Specified target render target, pass null to render target to the back buffer.</param>
        public abstract void ApplyPostProcessToRenderTarget(Texture2D processedTexture, RenderTarget2D targetRenderTarget);
        /// <summary>
		/// To be implemented from a subclass, an interface method from IDisposable
		/// </summary>
        public abstract void Dispose();
        #region Properties
        /// <summary>
        /// Name of this component.
        /// </summary>
        protected string Name
        {
            get
            {
                return name;
            }
        }
        #endregion

        /// <summary>
        /// Constructor for the base PostProcess class
        /// </summary>
        /// <param name="postProcessEngine">Reference to the engine that relate to this class.</param>
        /// <param name="effectAssetName">Relative path name of the effect shader.</param>
        public BasePostProcess(PostProcessEngine postProcessEngine, string effectAssetName)
        {
            this.postProcessEngine = postProcessEngine;
            // Subscribing here means the engine keeps a reference to this instance and calls back
            // on every resize; nothing in this class removes the handler, so a subclass whose
            // callback does work removes it in its own Dispose.
            this.postProcessEngine.onScreenSizeChanged += new PostProcessEngine.ScreenSizeChanged(ScreenSizeChangedCallBack);
            // Registered so that the engine's Dispose disposes this post process.
            this.postProcessEngine.AddPostProcess(this);
            name = effectAssetName;
            // Loading runs inside the base constructor, so a subclass's OnFinishedLoadingEffect
            // and any resize work it triggers run before the subclass constructor body and its
            // field initializers have taken effect in its own constructor.
            LoadEffect(effectAssetName);
        }

        /// <summary>
        /// Override this method to handle when the screen size changed
        /// </summary>
        /// <param name="screenWidth">Changed screen's width</param>
        /// <param name="screenHeight">Changed screen's height</param>
        protected virtual void ScreenSizeChangedCallBack(int screenWidth, int screenHeight)
        {
        }

        /// <summary>
        /// Load the specified effect, then notify the subclass that loading has finished.
        /// </summary>
        /// <param name="assetName">Asset name of the effect to load.</param>
        private void LoadEffect(string assetName)
        {
            // The asset name is resolved relative to the content manager's root directory, so a
            // name like "PostProcess.Effect.Bloom" maps to a file under that folder.
            effectShader = postProcessEngine.PostProcessContentManager.Load<Effect>(assetName);
            // Subclasses look up their effect parameters in this hook; effectShader is set just
            // before, so overrides may read it but must not rely on their own constructor having
            // run.
            OnFinishedLoadingEffect();
        }

        /// <summary>
        /// This method is called when the effect has finish loading.
        /// </summary>
        protected virtual void OnFinishedLoadingEffect()
        {
        }

        /// <summary>
        /// Apply the PostProcess effect to the back buffer.
        /// </summary>
        /// <param name="backBufferIndex">Index in the back buffer array that specified which back buffer to be applied the post process effect</param>
        public void ApplyPostProcessToRenderTarget(int backBufferIndex, RenderTarget2D targetRenderTarget)
        {
            // Index 0 is what the parameterless and render-target-only overloads pass, so the
            // engine's first back buffer texture is the default input.
            ApplyPostProcessToRenderTarget(postProcessEngine.GetBackBufferTexture(backBufferIndex), targetRenderTarget);
        }
        /// <summary>
        /// Apply the PostProcess effect to the specified render target
        /// </summary>
        /// <param name="targetRenderTarget">Specified render target, use Null value to render to the back buffer.</param>
        public void ApplyPostProcessToRenderTarget(RenderTarget2D targetRenderTarget)
        {
            ApplyPostProcessToRenderTarget(0, targetRenderTarget);
        }
        /// <summary>
        /// Apply the PostProcess effect to the specified render target
        /// </summary>
        /// <param name="processedRendertarget">Render target to be applied to this post process.</param>
        /// <param name="targetRenderTarget">Specified render target, use Null value to render to the back buffer.</param>
        public void ApplyPostProcessToRenderTarget(RenderTarget2D processedRendertarget, RenderTarget2D targetRenderTarget)
        {
            // Unbinding slot 0 first lets the source render target's texture be read; a target
            // still bound for output cannot be sampled as input at the same time.
            postProcessEngine.SetRenderTarget(0, null);
            // The processed render target must not be null, since GetTexture is called on it
            // directly.
            ApplyPostProcessToRenderTarget(processedRendertarget.GetTexture(), targetRenderTarget);
        }
        /// <summary>
        /// Apply the PostProcess effect to the back buffer
        /// </summary>
        /// <param name="processedTexture">Texture to be applied to this post process.</param>
        public void ApplyPostProcessToBackBuffer(Texture2D processedTexture)
        {
            ApplyPostProcessToRenderTarget(processedTexture, null);
        }
        /// <summary>
        /// Apply the PostProcess effect to the back buffer
        /// </summary>
        /// <param name="backBufferIndex">Index of the back buffer to be applied to this post process.</param>
        public void ApplyPostProcessToBackBuffer(int backBufferIndex)
        {
            postProcessEngine.SetRenderTarget(0, null);
            ApplyPostProcessToRenderTarget(postProcessEngine.GetBackBufferTexture(backBufferIndex), null);
        }
        /// <summary>
        /// Apply the PostProcess effect to the back buffer
        /// </summary>
        public void ApplyPostProcessToBackBuffer()
        {
            ApplyPostProcessToRenderTarget(0, null);
        }
        /// <summary>
        /// Apply the PostProcess effect to the back buffer
        /// </summary>
        /// <param name="processedRendertarget">Render target to be applied to this post process.</param>
        public void ApplyPostProcessToBackBuffer(RenderTarget2D processedRendertarget)
        {
            postProcessEngine.SetRenderTarget(0, null);
            ApplyPostProcessToRenderTarget(processedRendertarget.GetTexture(), null);
        }

        /// <summary>
        /// An interface method of IDisposable
        /// </summary>
        void IDisposable.Dispose()
        {
            // Only the explicit interface path checks the flag; callers of the public abstract
            // Dispose rely on each subclass guarding against a second call.
            if (!disposed)
            {
                Dispose();
            }
        }
    }
}
