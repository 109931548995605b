// Stand-in for the Quantum web framework: the work context and its scope, the service register
// that the host calls, and the scope helpers of QuantumContexts.Context.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;

namespace Quantum.Framework
{
    /// <summary>The services of one request or background task.</summary>
    public interface IWorkContext
    {
        IServiceProvider ServiceProvider { get; }
    }

    /// <summary>A dependency-injection scope with its work context; disposing it ends the scope.</summary>
    public interface IWorkContextScope : IDisposable
    {
        IWorkContext WorkContext { get; }
    }

    /// <summary>The host finds the implementations of this and calls ConfigureServices at start.</summary>
    public interface IQuantumServiceRegister
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration, IHostEnvironment hostEnvironment);
    }
}

namespace Quantum.Framework.WorkContexts
{
    /// <summary>The work context a host registers as scoped: the services of its scope.</summary>
    public class WorkContext : IWorkContext
    {
        public WorkContext(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        public IServiceProvider ServiceProvider { get; }
    }
}

namespace Quantum.Framework.QuantumContexts
{
    /// <summary>The root services, set by the host at start, and new scopes for background work.</summary>
    public static class Context
    {
        public static IServiceProvider RootServiceProvider { get; set; }

        public static IWorkContextScope CreateScopeWithWorkContextForNewTask()
        {
            return NewScope(RootServiceProvider);
        }

        public static IWorkContextScope CreateScopeWithWorkContextForNewTask(this IWorkContext workContext)
        {
            return NewScope(workContext.ServiceProvider);
        }

        private static IWorkContextScope NewScope(IServiceProvider serviceProvider)
        {
            return new WorkContextScope(serviceProvider.CreateScope());
        }

        private class WorkContextScope : IWorkContextScope
        {
            private readonly IServiceScope _scope;

            public WorkContextScope(IServiceScope scope)
            {
                _scope = scope;
                WorkContext = scope.ServiceProvider.GetRequiredService<IWorkContext>();
            }

            public IWorkContext WorkContext { get; }

            public void Dispose() => _scope.Dispose();
        }
    }
}
