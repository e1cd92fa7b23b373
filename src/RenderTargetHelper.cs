/*
 * Wraps an XNA RenderTarget2D and a depth-stencil buffer of the same size so a post-process pass
 * can draw offscreen and read the result back as a texture. The constructor rejects a zero width
 * or height, then calls CreateRenderTarget, which can be called again later to rebuild both
 * surfaces at a new size. Drawing must go Begin then End: Begin saves the device's depth buffer,
 * binds the target and its own depth buffer, and clears the color, while End puts back the saved
 * depth buffer and marks the cached texture stale. Texture fetches from the target lazily, only
 * when that stale flag is set.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Elvivex.PostProcess
{
	/// <summary>
	/// RenderTarget2Dを構築するヘルパメソッドを集めたクラス
	/// </summary>
	public class RenderTargetHelper : IDisposable
	{
		/// <summary>
		/// Set by the first Dispose call, so any later call does nothing.
		/// </summary>
		private bool disposed;
		private RenderTarget2D renderTarget;				// RenderTarget
		private GraphicsDevice graphicsDevice;
		private SurfaceFormat surfaceFormat;
		private Texture2D renderTargetResolvedTexture;			// RenderTargetのリゾルブ済みのテクスチャ
		private DepthStencilBuffer renderTargetDepthBuffer;		// RenderTargetのDepthStencilBuffer
		private DepthStencilBuffer oldDepthBuffer;			// 元のDepthStencilBuffer
		/// <summary>
		/// True only between Begin and End; both methods check it to enforce that they alternate.
		/// </summary>
		private bool onUsingRenderTarget = false;					// レンダリングターゲットが使用中であるか？
		/// <summary>
		/// Starts true so the first Texture read fetches from the target; CreateRenderTarget and
		/// End set it again.
		/// </summary>
		private bool dirtyTexture = true;							// レンダリングターゲットのテクスチャが無効（変更された）であるか？

		// レンダリングターゲットのテクスチャを取得
		public Texture2D Texture
		{
			get
			{
				// Fetches only when stale, so two reads after one End call GetTexture once and
				// return the same object.
				if ( dirtyTexture ) {
					renderTargetResolvedTexture = this.renderTarget.GetTexture();
					dirtyTexture = false;
				}
				return renderTargetResolvedTexture;
			}
		}

		// レンダーターゲットの幅を取得
		public int Width
		{
			get
			{
				return this.renderTarget.Width;
			}
		}

		// レンダーターゲットの高さを取得
		public int Height
		{
			get
			{
				return this.renderTarget.Height;
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="postProcessEngine">ポストプロセスエンジンクラスのインスタンス</param>
		/// <param name="renderTargetWidth">レンダーターゲットの幅</param>
		/// <param name="renderTargetHeight">レンダーターゲットの高さ</param>
		public RenderTargetHelper( PostProcessEngine postProcessEngine, int renderTargetWidth, int renderTargetHeight )
			: this( postProcessEngine, renderTargetWidth, renderTargetHeight, SurfaceFormat.Color )
		{
			
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="postProcessEngine">ポストプロセスエンジンクラスのインスタンス</param>
		/// <param name="renderTargetWidth">レンダーターゲットの幅</param>
		/// <param name="renderTargetHeight">レンダーターゲットの高さ</param>
		/// <param name="surfaceFormat">サーフェイスフォーマット</param>
		public RenderTargetHelper( PostProcessEngine postProcessEngine, int renderTargetWidth, int renderTargetHeight, SurfaceFormat surfaceFormat )
		{
			// All later creation, binding and clearing use this device.
			graphicsDevice = postProcessEngine.GraphicsDevice;
			this.surfaceFormat = surfaceFormat;

			// レンダーターゲットのサイズが0の場合は例外
			if ( renderTargetWidth == 0 ) {
				throw new System.ApplicationException( "Render target width of render target must be greater than 0" );
			}

			// レンダーターゲットのサイズが0の場合は例外
			if ( renderTargetHeight == 0 ) {
				throw new System.ApplicationException( "Render target height of render target must be greater than 0" );
			}

			// The new target takes its multisample type and quality, and its depth buffer format,
			// from the device's current presentation parameters.
			CreateRenderTarget( renderTargetWidth, renderTargetHeight );
		}

		/// <summary>
		/// レンダリングターゲットを作成 
		/// </summary>
		/// <param name="renderTargetWidth">レンダーターゲットの幅</param>
		/// <param name="renderTargetHeight">レンダーターゲットの高さ</param>
		public void CreateRenderTarget( int renderTargetWidth, int renderTargetHeight )
		{
			// 以前に作成したRenderTargetがある場合はそれを破棄する
			if ( renderTarget != null ) {
				// Recreating releases the old target and depth buffer first, so the texture cached
				// from the old target is marked stale and fetched anew from the new one.
				renderTarget.Dispose();
				renderTarget = null;
				dirtyTexture = true;
			}

			// 以前に作成したRenderTargetのDepthStencilBufferがある場合はそれを破棄する
			if ( renderTargetDepthBuffer != null ) {
				renderTargetDepthBuffer.Dispose();
				renderTargetDepthBuffer = null;
			}

			// 現在のPresentationParametersを取得
			PresentationParameters pp = this.graphicsDevice.PresentationParameters;
		    // 新規にレンダーターゲットを作成
			renderTarget = new RenderTarget2D(
				this.graphicsDevice,
				renderTargetWidth,	// 幅
				renderTargetHeight,	// 高さ
				1,// ミップ数
				surfaceFormat, // フォーマット
				pp.MultiSampleType,	// 現在のMultiSampleType
				pp.MultiSampleQuality 	// 現在のMultiSampleQualityType
				);

			// DepthStencilBufferを構築
			renderTargetDepthBuffer = new DepthStencilBuffer( this.graphicsDevice,
															 renderTargetWidth,
															 renderTargetHeight,
															 pp.AutoDepthStencilFormat,
															 pp.MultiSampleType,
															 pp.MultiSampleQuality );
		}

		/// <summary>
		/// レンダリングターゲットの描画を開始
		/// </summary>
		public void Begin(int renderTargetIndex)
		{
			// Throws before touching any device state, so a repeated Begin leaves the saved depth
			// buffer intact.
			if ( onUsingRenderTarget ) {
				throw new System.ApplicationException( "you call begin twice" );
			}

			// The device's current depth buffer is kept so End can restore it.
			onUsingRenderTarget = true;
			// 元のDepthStencilBufferを保存
			oldDepthBuffer = graphicsDevice.DepthStencilBuffer;

			// レンダーターゲットへの描画を行うように設定
			this.graphicsDevice.SetRenderTarget( renderTargetIndex, renderTarget );
			// The render target needs a depth buffer of its own size and multisampling, which is
			// why one is built alongside it.
			this.graphicsDevice.DepthStencilBuffer = renderTargetDepthBuffer;

			// レンダリングターゲットをクリアする
			this.graphicsDevice.Clear( ClearOptions.Target, Color.TransparentBlack, 1.0f, 0 );
		}

		/// <summary>
		/// レンダリングターゲットの描画を終了
		/// </summary>
		public void End()
		{
			// An End without a matching Begin throws and leaves the device as it is.
			if ( !onUsingRenderTarget ) {
				throw new System.ApplicationException( "you call end twice" );
			}

			// End restores only the depth buffer; the render target bound in Begin stays set on
			// the device.
			onUsingRenderTarget = false;
			// 保存しておいたデプスステンシルバッファを元に戻す
			this.graphicsDevice.DepthStencilBuffer = oldDepthBuffer;

			// レンダーターゲットの描画が終了したのでTexturePropertyを更新フラグ有効
			dirtyTexture = true;
		}

		/// <summary>
		/// レンダーターゲットのサイズが一致するか判定 
		/// </summary>
		/// <param name="renderTargetWidth">レンダーターゲットの幅</param>
		/// <param name="renderTargetHeight">レンダーターゲットの高さ</param>
		/// <returns>レンダーターゲットのサイズが一致すればTRUE</returns>
		public bool IsSizeMatched( int renderTargetWidth, int renderTargetHeight )
		{
			// For example, a 640x480 target asked about 640x360 returns false, telling the caller
			// to call CreateRenderTarget with the new size.
			if ( this.renderTarget.Width != renderTargetWidth || this.renderTarget.Height != renderTargetHeight ) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// 使用しているリソースを破棄
		/// </summary>
		public void Dispose()
		{
			// Each resource is released only if it exists and is not already disposed.
			if ( !disposed ) {
				// RenderTargetの解放
				if ( renderTarget != null && !this.renderTarget.IsDisposed ) {
					renderTarget.Dispose();
					renderTarget = null;
				}

				// DepthStencilBufferの解放
				if ( renderTargetDepthBuffer != null && !renderTargetDepthBuffer.IsDisposed ) {
					renderTargetDepthBuffer.Dispose();
					renderTargetDepthBuffer = null;
				}

				// Set even when both fields were already null, so Dispose runs its body at most
				// once.
				disposed = true;
			}
		}
	}
}
