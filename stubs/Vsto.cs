// STAND-IN for the VSTO runtime (Microsoft.Office.Tools, Microsoft.VisualStudio.Tools.Applications), which no
// package registry serves: the add-in base class with the lifecycle that a host drives, and the collections
// that VSTO's generated code names. Only the members that PrinoRia's generated code and its host call.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Office.Core;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }

    // The calls a host makes on an add-in, in this order.
    public interface IEntryPoint
    {
        void Initialize(IServiceProvider hostContext);
        void InitializeDataBindings();
        void FinishInitialization();
        void OnShutdown();
    }
}

namespace Microsoft.VisualStudio.Tools.Applications
{
    public interface IHostItemProvider
    {
        object GetHostObject(Type primaryType, string primaryCookie);
    }

    public interface ICachedDataProvider
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }
}

namespace Microsoft.VisualStudio.Tools.Office
{
    public interface IOfficeEntryPoint
    {
        object RequestService(Guid serviceGuid);
    }
}

namespace Microsoft.Office.Tools
{
    using Microsoft.VisualStudio.Tools.Applications;

    // The add-in makes no task panes: the collection stays empty, with nothing to initialize or dispose.
    public class CustomTaskPaneCollection : IDisposable
    {
        public CustomTaskPaneCollection(IHostItemProvider hostItemProvider, IServiceProvider hostContext, string primaryCookie, object container, string identifier)
        {
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    using Microsoft.Office.Interop.Outlook;
    using Microsoft.VisualStudio.Tools.Applications;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;

    public interface IFormRegion
    {
    }

    public class FormRegionReadOnlyCollection : ReadOnlyCollection<IFormRegion>
    {
        public FormRegionReadOnlyCollection() : base(new List<IFormRegion>())
        {
        }

        public FormRegionReadOnlyCollection(IList<IFormRegion> list) : base(list)
        {
        }
    }

    public class OutlookAddIn : IEntryPoint, Microsoft.VisualStudio.Tools.Office.IOfficeEntryPoint, IHostItemProvider
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public OutlookAddIn(string primaryCookie, string identifier)
        {
        }

        protected IServiceProvider HostContext { get; private set; }
        protected IHostItemProvider ItemProvider { get { return this; } }
        protected ICachedDataProvider DataHost { get { return (ICachedDataProvider)HostContext.GetService(typeof(ICachedDataProvider)); } }

        void IEntryPoint.Initialize(IServiceProvider hostContext)
        {
            HostContext = hostContext;
            Initialize();
        }

        void IEntryPoint.InitializeDataBindings()
        {
            InitializeDataBindings();
        }

        void IEntryPoint.FinishInitialization()
        {
            FinishInitialization();
        }

        void IEntryPoint.OnShutdown()
        {
            OnShutdown();
        }

        public object RequestService(Guid serviceGuid)
        {
            return serviceGuid == typeof(IRibbonExtensibility).GUID ? CreateRibbonExtensibilityObject() : null;
        }

        public object GetHostObject(Type primaryType, string primaryCookie)
        {
            return HostContext.GetService(primaryType);
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void InitializeDataBindings()
        {
        }

        protected virtual void FinishInitialization()
        {
            OnStartup();
        }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        protected T GetHostItem<T>(Type primaryType, string primaryCookie)
        {
            return (T)ItemProvider.GetHostObject(primaryType, primaryCookie);
        }

        // Nothing of the add-in is bound to data here: nothing to hold back while it initializes.
        protected void BeginInit()
        {
        }

        protected void EndInit()
        {
        }

        protected virtual void OnStartup()
        {
            if (Startup != null)
            {
                Startup(this, EventArgs.Empty);
            }
        }

        protected virtual void OnShutdown()
        {
            if (Shutdown != null)
            {
                Shutdown(this, EventArgs.Empty);
            }
        }

        // An Outlook add-in has no form regions of its own here: each window's collection is empty.
        public T GetFormRegions<T>(object window) where T : FormRegionReadOnlyCollection, new()
        {
            return new T();
        }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonReadOnlyCollection
    {
        /// <summary>
        /// The context is ignored and an empty collection is returned, unlike VSTO, which gives the
        /// ribbons open in that window.
        /// </summary>
        protected T GetRibbonContextCollection<T>(object context) where T : RibbonReadOnlyCollection, new()
        {
            return new T();
        }
    }
}
