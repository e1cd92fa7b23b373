/*
 * Presents an existing GraphicsDevice as an IGraphicsDeviceService, so the engine can register it
 * with its service provider. This class never raises its four device events. Dispose clears the
 * device reference and all event subscribers.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Elvivex.PostProcess
{ 
    public class PostProcessGraphicService : IGraphicsDeviceService, IDisposable
    {
        GraphicsDevice graphicsDevice;
        public PostProcessGraphicService(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public event EventHandler DeviceCreated;
        public event EventHandler DeviceDisposing;
        public event EventHandler DeviceReset;
        public event EventHandler DeviceResetting;

        public GraphicsDevice GraphicsDevice
        {
            get {return graphicsDevice; }
        }
        bool disposed;
        public void Dispose()
        {
            if(!disposed)
            {
                // After Dispose, GraphicsDevice returns null.
                graphicsDevice = null;
                DeviceCreated = null;
                DeviceDisposing = null;
                DeviceReset = null;
                DeviceResetting = null;
                disposed = true;
            }
        }
    }
}
