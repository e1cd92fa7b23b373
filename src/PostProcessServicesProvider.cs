using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;


namespace Elvivex.PostProcess
{
    /// <summary>
    /// PostProcessServicesProvider. Used to provide GraphicsDevice service.
    /// </summary>
    public class PostProcessServicesProvider : IServiceProvider, IDisposable
    {
        private Dictionary<Type, object> servicesItemDictionary = new Dictionary<Type, object>();
        /// <summary>
        /// Add service to the user privided service
        /// </summary>
        /// <param name="type">Type of the service.</param>
        /// <param name="service">Service Instance.</param>
        public void AddServices(Type type, object service)
        {
            // A type already registered is kept; a second registration for the same type is
            // silently ignored.
            if (!servicesItemDictionary.ContainsKey(type))
                servicesItemDictionary.Add(type, service);
        }
        /// <summary>
        /// Interface function from IServiceProvider.
        /// </summary>
        /// <param name="serviceType">Type of the service being fetched.</param>
        /// <returns>Object of that Type.</returns>
        public object GetService(Type serviceType)
        {
            if (servicesItemDictionary.ContainsKey(serviceType))
            {
                return servicesItemDictionary[serviceType];
            }
            else
            {
                // Throwing differs from the usual convention of returning null for an unknown
                // service, so callers such as ContentManager receive an exception instead.
                throw new ApplicationException("No requested service is found");
            }
        }

        #region IDisposable Members

        bool disposed;
        /// <summary>
        /// Dispose PostProcessServicesProvider
        /// </summary>
        public void Dispose()
        {
            if (!disposed) 
            {
                servicesItemDictionary.Clear();
                disposed = true;
            }
        }

        #endregion
    }
    /// <summary>
    /// Content manager that loads the post process effects.
    /// </summary>
    public class PostProcessContentManager : ContentManager
    {
        /// <summary>
        /// Create the content manager with the effects root directory.
        /// </summary>
        /// <param name="postProcessServicesProvider">Provider of the services needed to load content.</param>
        public PostProcessContentManager(PostProcessServicesProvider postProcessServicesProvider)
            : base(postProcessServicesProvider)
        {
            // Asset names passed to Load are resolved under this folder, relative to the
            // application's content location.
            RootDirectory = "Content/Effects/";
        }
    }
}
