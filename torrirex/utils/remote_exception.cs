/*
 * Captures an exception and its inner chain as serializable exception_data so the details survive
 * crossing a serialization boundary. remote_exception carries that snapshot and writes it into and
 * reads it from SerializationInfo under one key. exception_data offers ways to walk, search and
 * flatten the chain. A separate extension searches live Exception chains by type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using torrirex.logging;

namespace torrirex.utils
{
    [Serializable]
    public class remote_exception : Exception
    {
        public remote_exception()
        {
            original_ex_data_ = null;
        }

        /// <summary>
        /// The message gets a "remote_exception::" prefix, and the full inner chain is captured.
        /// </summary>
        public remote_exception(Exception e)
            : base("remote_exception::" + e.Message)
        {
            original_ex_data_ = exception_data.from(e, true);
        }

        // This constructor is needed for serialization.
        protected remote_exception(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one written in GetObjectData exactly, or the data is lost on
            // deserialization.
            original_ex_data_ = info.GetValue("original_exection_data", typeof(exception_data)) as exception_data;
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("original_exection_data", original_ex_data_);
            base.GetObjectData(info, context);
        }

        public exception_data original_exection_data
        {
            get { return original_ex_data_; }
        }

        private readonly exception_data original_ex_data_;
    }


    [Serializable]
    public class exception_data
    {
        public string message = "";
        public string stack_trace = "";
        public Type ex_type;
        public IDictionary<string, string> data;
        public exception_data inner;

        /// <summary>
        /// Throws if ex_type is unset, as for an instance built without from.
        /// </summary>
        public string type
        {
            get { return ex_type.FullName; }
        }

        /// <summary>
        /// Null input gives null, so recursion ends at the innermost exception. A missing stack
        /// trace is stored as a reformatted empty string.
        /// </summary>
        public static exception_data from(Exception e, bool fill_inner)
        {
            if (e == null)
            {
                return null;
            }
            var res = new exception_data
                          {
                              ex_type = e.GetType(),
                              message = e.Message,
                              stack_trace =  reformat_stack(e.StackTrace ?? ""),
                              data = logging_helper.exception_reflection_info(e)
                          };
            if (fill_inner && e.InnerException != null)
            {
                res.inner = from(e.InnerException, true);
            }
            return res;
        }

        /// <summary>
        /// Splits on CRLF and ends every line with a single LF, so the result always ends with
        /// "\n". An empty stack becomes "\n".
        /// </summary>
        public static string reformat_stack(string stack)
        {
            var sb = new StringBuilder();
            var args = Regex.Split(stack, @"\r\n");
            foreach(var arg in args)
            {
                sb.AppendFormat("{0}\n", arg);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the innermost entry, or this one when there is no inner entry.
        /// </summary>
        public exception_data find_source_exception()
        {
            var top = this;
            while(top.inner != null)
            {
                top = top.inner;
            }
            return top;
        }

        /// <summary>
        /// As an iterator, nothing runs until enumeration starts. The chain is then listed from
        /// this entry inward, and this entry comes first.
        /// </summary>
        public IEnumerable<exception_data> all_exceptions()
        {
            var exceptions = new List<exception_data>();
            var data = this;
            while (data != null)
            {
                exceptions.Add(data);
                data = data.inner;
            }

            foreach(var ex in exceptions)
            {
                yield return ex;
            }
        }

        /// <summary>
        /// Same walk as all_exceptions but starting at inner, so this entry is excluded.
        /// </summary>
        public IEnumerable<exception_data> all_inner_exceptions()
        {
            var exceptions = new List<exception_data>();
            var data = inner;
            while (data != null)
            {
                exceptions.Add(data);
                data = data.inner;
            }

            foreach (var ex in exceptions)
            {
                yield return ex;
            }
        }

        /// <summary>
        /// The four fixed keys win: a data entry named "Type", "Message", "StackTrace" or
        /// "InnerException" is dropped. Inner entries nest as dictionaries.
        /// </summary>
        public IDictionary<string,object> as_dictionary()
        {
            var main_array = new Dictionary<string,object>
                             {
                                 {"Type", type},
                                 {"Message", message},
                                 {"StackTrace", stack_trace},
                                 {"InnerException", inner == null ? null : inner.as_dictionary()}
                             };
            if (data != null)
            {
                foreach (var pair in data)
                {
                    if (!main_array.ContainsKey(pair.Key))
                    {
                        main_array.Add(pair.Key, pair.Value);

                    }
                }
            }
            return main_array;
            
        }

        /// <summary>
        /// Matches the exact type only, so subclasses of T are not found. The search starts at this
        /// entry.
        /// </summary>
        public exception_data find_exception<T>() where T : class
        {
            foreach(var exp in all_exceptions())
            {
                if (exp.ex_type == typeof(T))
                    return exp;
            }
            return null;
        }
    }

    public static class exception_extentions
    {
        /// <summary>
        /// Unlike find_exception, the is test also matches subclasses of T. The search starts with
        /// e itself and walks InnerException until it finds a match or runs out, returning null.
        /// </summary>
        public static T find_inner_exception<T>(this Exception e) where T : class
        {
            if(e == null)
                return default(T);
            do
            {
                if (e is T)
                    return e as T;
                e = e.InnerException;
            }
            while (e != null);
            return default(T);

        }
    }
}
