/*
 * Supplies the addresses used for trial requests and for submitting statistics, feedback and
 * feedback files.
 */
using System;

namespace torrirex.appserver.defs
{
    public interface channel_configuration
    {
        Uri trial_request_address { get; }

        Uri submit_stat_address { get; }

        Uri submit_feedback_address { get; }

        Uri submit_feedback_file_address { get; }
    }
}
