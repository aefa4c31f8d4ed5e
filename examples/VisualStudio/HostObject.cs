using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudioExample
{
	/// <summary>
	/// A Visual Studio object as the package sees it: the interop interface T over a plain object
	/// that has only the members the package's calls use (a property is its get_/set_ method). Any
	/// other member throws NotImplementedException. The object also casts to the other interfaces
	/// given and to those the plain object implements.
	/// </summary>
	internal sealed class HostObject : RealProxy, IRemotingTypeInfo
	{
		private readonly object target;
		private readonly Type[] interfaces;

		private HostObject(Type type, object target, Type[] interfaces)
			: base(type)
		{
			this.target = target;
			this.interfaces = interfaces;
		}

		public static T Of<T>(object target, params Type[] interfaces)
		{
			return (T) new HostObject(typeof(T), target, interfaces).GetTransparentProxy();
		}

		public string TypeName
		{
			get { return target.GetType().FullName; }
			set { }
		}

		public bool CanCastTo(Type type, object proxy)
		{
			return type.IsAssignableFrom(GetProxiedType()) || type.IsInstanceOfType(target) || Array.Exists(interfaces, type.IsAssignableFrom);
		}

		public override IMessage Invoke(IMessage message)
		{
			IMethodCallMessage call = (IMethodCallMessage) message;
			MethodInfo method = target.GetType().GetMethod(call.MethodName, (Type[]) call.MethodSignature);
			if (method == null)
				return new ReturnMessage(new NotImplementedException(call.MethodBase.DeclaringType.Name + "." + call.MethodName), call);
			object[] args = call.Args;
			try
			{
				object result = method.Invoke(target, args);
				return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
			}
			catch (TargetInvocationException ex)
			{
				return new ReturnMessage(ex.InnerException, call);
			}
		}
	}
}
