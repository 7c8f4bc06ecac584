/*
 * Implements external_logging with methods that discard every message and exception, so it can
 * stand wherever a logger is required.
 */
using System;

namespace torrirex.appserver.cfg.sql
{
    public class nop_external_logging : external_logging
    {
        public void info(string msg) {}

        public void warning(string msg) {}

        public void error(string msg) {}

        public void error(Exception exception) {}
    }
}
