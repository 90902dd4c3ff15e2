using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Microsoft.VisualStudio;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace AdvInstHost
{
    /// <summary>
    /// A Visual Studio interface that answers every call with a default value (interfaces with
    /// another such object), unless an answer is given for the member's name. It can be cast to any
    /// interface, as a COM object can.
    /// </summary>
    public class Fake : RealProxy, IRemotingTypeInfo
    {
        private readonly Dictionary<string, Func<object[], object>> mAnswers;

        private Fake(Type aType, Dictionary<string, Func<object[], object>> aAnswers) : base(aType)
        {
            mAnswers = aAnswers;
        }

        public static T Of<T>(Dictionary<string, Func<object[], object>> aAnswers = null)
        {
            return (T)new Fake(typeof(T), aAnswers ?? new Dictionary<string, Func<object[], object>>()).GetTransparentProxy();
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type aType, object aProxy)
        {
            return aType.IsInterface;
        }

        public override IMessage Invoke(IMessage aMessage)
        {
            var call = (IMethodCallMessage)aMessage;
            var method = (MethodInfo)call.MethodBase;
            var args = call.Args;
            Func<object[], object> answer;
            object result;
            if (mAnswers.TryGetValue(method.Name, out answer))
                result = answer(args);
            else if (method.ReturnType.IsInterface)
                result = new Fake(method.ReturnType, new Dictionary<string, Func<object[], object>>()).GetTransparentProxy();
            else
                result = method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
        }
    }

    /// <summary>
    /// The site Visual Studio gives a project or a package: the services registered here, by type.
    /// </summary>
    public class FakeSite : IOleServiceProvider, IServiceProvider
    {
        private readonly Dictionary<Guid, object> mServices = new Dictionary<Guid, object>();

        public FakeSite Add(Type aServiceType, object aService)
        {
            mServices[aServiceType.GUID] = aService;
            return this;
        }

        /// <summary>
        /// The site itself as the OLE service provider, as Visual Studio's service provider answers.
        /// </summary>
        public object GetService(Type aServiceType)
        {
            if (aServiceType == typeof(IOleServiceProvider))
                return this;
            object service;
            return mServices.TryGetValue(aServiceType.GUID, out service) ? service : null;
        }

        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            object service;
            if (!mServices.TryGetValue(guidService, out service))
                return VSConstants.E_NOINTERFACE;
            ppvObject = Marshal.GetIUnknownForObject(service);
            return VSConstants.S_OK;
        }
    }
}
