using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting
{
    /// <summary>
    /// A stand-in for an interface the code is handed: each member answers with what the test gives
    /// for its name (a null answer: the default value, a completed task of it for an async member);
    /// shared by the Operations and Services test projects.
    /// </summary>
    internal sealed class Stand<T> : RealProxy
    {
        private readonly Func<string, object[], object> answer;

        private Stand(Func<string, object[], object> answer)
            : base(typeof(T))
        {
            this.answer = answer;
        }

        public static T Of(Func<string, object[], object> answer = null) => (T)new Stand<T>(answer).GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            object result = this.answer?.Invoke(method.Name, call.Args) ?? Default(method.ReturnType);
            return new ReturnMessage(result, call.Args, call.ArgCount, call.LogicalCallContext, call);
        }

        private static object Default(Type type)
        {
            if (type == typeof(Task))
            {
                return Task.CompletedTask;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var value = Default(type.GetGenericArguments()[0]);
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new[] { value });
            }

            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
