/*
 * Looks up localized text by key through an IResourceGetter that is resolved lazily from the root
 * service provider and cached in a static property. When no getter is registered, both overloads
 * fall back to returning the key itself.
 */
using Microsoft.Extensions.DependencyInjection;
using Quantum.Framework.ImportExport.Abstractions.Interfaces;
using Quantum.Framework.QuantumContexts;
namespace Quantum.Framework.ImportExport.Abstractions
{
    /// <summary>
    /// 全局通用参数
    /// </summary>
    internal static class C
    {
        /// <summary>
        /// Stays null while no IResourceGetter is registered, so every call repeats the service
        /// lookup until one is available.
        /// </summary>
        internal static IResourceGetter _resourceGetter { get; private set; }

        public static string R(string key)
        {
            if (_resourceGetter == null)
            {
                _resourceGetter = QuantumContexts.Context.RootServiceProvider.GetService<IResourceGetter>();
            }
            if (_resourceGetter == null)
            {
                return key;
            }
            return _resourceGetter.GetResource(key);
        }

        /// <summary>
        /// Does the same lookup as the one-argument overload, but passes a system id and module id
        /// through to the getter along with the key.
        /// </summary>
        public static string R(string key, string sysId, string moduleId)
        {
            if (_resourceGetter == null)
            {
                _resourceGetter = QuantumContexts.Context.RootServiceProvider.GetService<IResourceGetter>();
            }
            if (_resourceGetter == null)
            {
                return key;
            }
            return _resourceGetter.GetResource(key, sysId, moduleId);
        }
    }
}
