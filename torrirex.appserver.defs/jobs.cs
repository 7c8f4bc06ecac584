/*
 * Scheduler contract: named jobs run an action from a UTC start time, with an optional end time,
 * repeat interval and repeat count, and are deleted, paused or resumed by name.
 */
using System;

namespace torrirex.appserver.defs
{
    public interface jobs
    {
        void create(string job_name, string description, Action action, DateTime startTimeUtc, DateTime? endTimeUtc);

        void create(string job_name, string description, Action action, DateTime startTimeUtc, DateTime? endTimeUtc,
            TimeSpan repeat_interval, int repeat_count);

        void delete(string job_name);

        void pause(string job_name);

        void resume(string job_name);
    }
}
