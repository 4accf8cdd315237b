/*
 * DesignerInfrastructure holds the shared services passed to it and keeps the FilterManager in a
 * Hashtable read by enum key. ModuleManager registers each module under its Guid and its name in
 * one dictionary and calls a public method of it by name through reflection.
 * InterModuleMethodInvoker goes through the same manager but always requires the module, so an
 * unregistered key throws where ModuleManager.InvokeModuleMethod may return null.
 */
namespace Quaretix.InShop.Designer.Modules
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using Quaretix.InShop.BusinessLayer;
    using Quaretix.InShop.Designer.Filters;
    using Quaretix.InShop.LMWrapper;

    public class DesignerInfrastructure
    {
        public enum ObjectIdentifier { FilterManager }

        private readonly Hashtable objects = new Hashtable();

        public DesignerInfrastructure(BusinessCore businessCore, LanguageManager languageManager, ModuleManager moduleManager, FilterManager filterManager)
        {
            BusinessCore = businessCore;
            LanguageManager = languageManager;
            ModuleManager = moduleManager;
            InterModuleMethodInvoker = new InterModuleMethodInvoker(moduleManager);
            objects[ObjectIdentifier.FilterManager] = filterManager;
        }

        public BusinessCore BusinessCore { get; private set; }

        public LanguageManager LanguageManager { get; private set; }

        public ModuleManager ModuleManager { get; private set; }

        public InterModuleMethodInvoker InterModuleMethodInvoker { get; private set; }

        public object GetObjectFromHashtable(ObjectIdentifier id)
        {
            // A key that was never stored gives null from the Hashtable, and the caller casts the
            // result.
            return objects[id];
        }
    }

    public class ModuleManager
    {
        private readonly Dictionary<object, object> modules = new Dictionary<object, object>();

        public void RegisterModule(Guid id, string name, object module)
        {
            // Guid and string keys never equal each other, so both entries live side by side.
            // Registering an id or a name again replaces only that entry and leaves an earlier
            // module under the other key.
            modules[id] = module;
            modules[name] = module;
        }

        // With required false, a module that is not loaded is skipped.
        public object InvokeModuleMethod(Guid id, bool required, string method, params object[] args)
        {
            return Invoke(id, required, method, args);
        }

        internal object Invoke(object key, bool required, string method, object[] args)
        {
            object module;
            if (!modules.TryGetValue(key, out module))
            {
                // Null is also what a void method returns, so a null result does not tell a
                // skipped module from a call.
                if (required) throw new ArgumentException("Modul " + key + " není načten.");
                return null;
            }
            // Only public methods are found, and an overloaded name throws
            // AmbiguousMatchException; a missing method throws even when required is false.
            MethodInfo methodInfo = module.GetType().GetMethod(method);
            if (methodInfo == null) throw new MissingMethodException(module.GetType().FullName, method);
            return methodInfo.Invoke(module, args);
        }
    }

    public class InterModuleMethodInvoker
    {
        private readonly ModuleManager moduleManager;

        public InterModuleMethodInvoker(ModuleManager moduleManager)
        {
            this.moduleManager = moduleManager;
        }

        public object InvokeModuleMethod(Guid moduleId, string method, params object[] args)
        {
            return moduleManager.Invoke(moduleId, true, method, args);
        }

        public object InvokeModuleMethod(string moduleName, string method, params object[] args)
        {
            return moduleManager.Invoke(moduleName, true, method, args);
        }
    }
}
