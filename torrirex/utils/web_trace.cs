/*
 * Records per-request timing checkpoints in HttpContext.Items and builds a report of them when the
 * request ran long. add_timing stores the ticks elapsed since the first checkpoint under a part
 * name, and get_timings_report later reads the same Items keys. Both do nothing unless the
 * appSettings key enable_timings is exactly True.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;

namespace torrirex.utils
{
    public static class web_trace
    {
        /// <summary>
        /// Item keys shared by add_timing and get_timings_report; the first two both hold the start
        /// ticks.
        /// </summary>
        public static string PerformanceCounterKey = "_page_performance_counter_";
        public static string PerformanceCounterHandlerExecuteStartKey = "_page_performance_handler_execute_start_";
        public static string PerformanceCounterTimingsKey = "_page_performance_counter_timings_";

        public static void add_timing(this HttpContext Context, string part)
        {
            if (Context == null)
                return;

            if (ConfigurationManager.AppSettings["enable_timings"] != "True")
            {
                return;
            }

            // получаем время начала выполнения
            object startnum = Context.Items[PerformanceCounterHandlerExecuteStartKey];
            if (startnum == null)
            {
                // The first checkpoint of a request stores the current ticks under both start
                // keys, so its own timing is about zero and later ones count from it.
                startnum = Context.Items[PerformanceCounterHandlerExecuteStartKey] = Context.Items[PerformanceCounterKey] = DateTime.Now.Ticks;
            }

            long timing = DateTime.Now.Ticks - (long)startnum ;
            if (!Context.Items.Contains(PerformanceCounterTimingsKey))
            {
                Context.Items.Add(PerformanceCounterTimingsKey, new Dictionary<string, long>());
            }
            Dictionary<string, long> dict = (Dictionary<string, long>)Context.Items[PerformanceCounterTimingsKey];
            // Timings are in 100 ns ticks, and reusing a part name overwrites the earlier value.
            dict[part] = timing;
        }

        public static string get_timings_report(this HttpContext Context)
        {
            if 
                (
                    ConfigurationManager.AppSettings["enable_timings"] == "True" 
                    &&
                    Context.Items.Contains(PerformanceCounterKey))
            {
                long endnum = DateTime.Now.Ticks;
                long startnum = (long)Context.Items[PerformanceCounterKey];
                TimeSpan totaltime = new TimeSpan(endnum - startnum);
                // A report is built only past one second, e.g. 25,000,000 ticks is 2.5 s, unless
                // timings_for_all_requests is True; otherwise, or when formatting throws, the
                // result is null.
                if (totaltime.TotalSeconds > 1 || ConfigurationManager.AppSettings["timings_for_all_requests"] == "True")
                {
                    Dictionary<string, long> dict = (Dictionary<string, long>)Context.Items[PerformanceCounterTimingsKey];
                    if (dict != null)
                    {
                        try
                        {
                            string timings = dict
                                .Select(x => string_tools.format("{0}: {1}", x.Key, new TimeSpan(x.Value).TotalSeconds))
                                .Aggregate("\t\t", (s, x) => s + "\n\t\t" + x);
                            return string.Format(
                                "Too long request handling: \n\tUrl '{0}' \n\tTotal time elapsed: {1}, \n\tTimings: \n{2}"
                                , Context.Request.Url.AbsoluteUri, totaltime.TotalSeconds, timings);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return null;
        }
    }
}
