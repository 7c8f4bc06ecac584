/*
 * Runs the decorators declared as attributes on a proxied method as a chain before the real call,
 * using Castle DynamicProxy. Intercept collects the decorator_interface attributes on the target
 * method, sorts them by their order value ascending and hands them to a fresh invocation_chain.
 * The chain passes itself to each decorator in turn, and a decorator moves the call on by calling
 * Proceed on it. Once every decorator has been entered, Proceed runs the underlying invocation.
 * Each intercepted call gets its own chain, so the position counter is never shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.DynamicProxy;
using System.Reflection;


namespace torrirex.utils.decorators
{
    public class decorator_interceptor : IInterceptor
    {
        /// <summary>
        /// IInvocation wrapper handed to the decorators; every member except Proceed forwards to
        /// the wrapped invocation, so argument and ReturnValue changes made through it reach the
        /// real call and the proxy's result.
        /// </summary>
        class invocation_chain : IInvocation
        {
            private readonly List<decorator_interface> _decorators;
            private readonly IInvocation _invocation;

            /// <summary>
            /// Index of the next decorator to enter; it only grows, and it equals the list count
            /// once all decorators have been entered.
            /// </summary>
            private int _current_decorator_index;

            public invocation_chain(IInvocation invocation, List<decorator_interface> decorators)
            {
                _invocation = invocation;
                _decorators = decorators;
                _current_decorator_index = 0;
            }

            #region IInvocation Members

            public void SetArgumentValue(int index, object value)
            {
                _invocation.SetArgumentValue(index, value);
            }

            public object GetArgumentValue(int index)
            {
                return _invocation.GetArgumentValue(index);
            }

            public MethodInfo GetConcreteMethod()
            {
                return _invocation.GetConcreteMethod();
            }

            public MethodInfo GetConcreteMethodInvocationTarget()
            {
                return _invocation.GetConcreteMethodInvocationTarget();
            }

            public object Proxy
            {
                get { return _invocation.Proxy; }
            }

            public object InvocationTarget
            {
                get { return _invocation.InvocationTarget; }
            }

            public Type TargetType
            {
                get { return _invocation.TargetType; }
            }

            public object[] Arguments
            {
                get { return _invocation.Arguments; }
            }

            public Type[] GenericArguments
            {
                get { return _invocation.GenericArguments; }
            }

            public MethodInfo Method
            {
                get { return _invocation.Method; }
            }

            public MethodInfo MethodInvocationTarget
            {
                get { return _invocation.MethodInvocationTarget; }
            }

            public object ReturnValue
            {
                get
                {
                    return _invocation.ReturnValue;
                }
                set
                {
                    _invocation.ReturnValue = value;
                }
            }

            public void Proceed()
            {
                if(_current_decorator_index != _decorators.Count)
                {
                     // The index is advanced before decorate runs, so a Proceed call from inside
                     // decorate reaches the next decorator instead of re-entering this one. A
                     // decorator that never calls Proceed stops the chain, and the target is then
                     // not invoked.
                     _decorators[_current_decorator_index++].decorate(this);
                    return;
                }
                
                // Reached at once when the method has no decorators.
                _invocation.Proceed();
            }

            #endregion
        }

        #region IInterceptor Members

        public void Intercept(IInvocation invocation)
        {
            // Attributes are read from the target method with inherit set to true. OrderBy sorts
            // ascending, so a decorator with order 1 runs before one with order 2 and wraps it.
            var decorators  = (from x in invocation.MethodInvocationTarget.GetCustomAttributes(typeof (decorator_interface), true) select (decorator_interface)x)
                               .OrderBy(x => x.order)
                               .ToList();
            var chain = new invocation_chain(invocation, decorators);
            chain.Proceed();
        }

        #endregion
    }
}
