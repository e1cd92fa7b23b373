// Stand-in for Microsoft XNA Framework 3.1's ContentManager: where XNA reads a compiled .xnb, this
// reads an effect's .fx source, <application folder>/<RootDirectory>/<assetName>.fx. It is not the
// real framework.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        private readonly IServiceProvider serviceProvider;
        private readonly Dictionary<string, object> loadedAssets = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public string RootDirectory { get; set; }

        /// <summary>
        /// Loads an Effect on the device of the provider's IGraphicsDeviceService; a name loaded
        /// before gives the same instance.
        /// </summary>
        public T Load<T>(string assetName)
        {
            object asset;
            if (!loadedAssets.TryGetValue(assetName, out asset))
            {
                IGraphicsDeviceService graphicsDeviceService =
                    (IGraphicsDeviceService)serviceProvider.GetService(typeof(IGraphicsDeviceService));
                string path = Path.Combine(AppContext.BaseDirectory, RootDirectory ?? "", assetName + ".fx");
                asset = new Effect(graphicsDeviceService.GraphicsDevice, File.ReadAllText(path));
                loadedAssets.Add(assetName, asset);
            }
            return (T)asset;
        }
    }
}
