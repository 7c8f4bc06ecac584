/*
 * Logs a call given as an expression tree, then runs it. When the logger's level is enabled, it
 * logs the expression's text before the call and, for value-returning calls, the result after. The
 * call runs whether or not logging is enabled. Exceptions are logged as errors and rethrown, and
 * failures inside the log calls themselves are swallowed.
 */
using System;
using System.Linq.Expressions;

namespace torrirex.logging.extensions {
public static class extensions {
    public static R info<R>(this logging_helper logger, Expression<Func<R>> expr) => log(logger, LoggingLevel.Info, expr);
    public static void info(this logging_helper logger, Expression<Action> expr) => log(logger, LoggingLevel.Info, expr);

    public static R debug<R>(this logging_helper logger, Expression<Func<R>> expr) => log(logger, LoggingLevel.Debug, expr);
    public static void debug(this logging_helper logger, Expression<Action> expr) => log(logger, LoggingLevel.Debug, expr);

    public static R log<R>(this logging_helper logger, LoggingLevel level, Expression<Func<R>> expr) {
        if (logger.need_logging(level)) {
            try {
                logger.log(level, logger.subsystem, message(expr));
            } catch {}
        }
        try {
            // Compiling inside the try means compile failures are logged and rethrown like call
            // failures. The expression is recompiled on each call.
            var ret = expr.Compile().Invoke();
            if (logger.need_logging(level)) {
                try {
                    // A null result formats as "-> " with nothing after it.
                    logger.log(level, logger.subsystem, $"-> {ret}");
                } catch {}
            }
            return ret;
        } catch (Exception e) {
            try {
                logger.error(e.ToString());
            } catch {}
            // A bare rethrow keeps the original stack trace.
            throw;
        }
    }

    public static void log(this logging_helper logger, LoggingLevel level, Expression<Action> expr) {
        if (logger.need_logging(level)) {
            try {
                logger.log(level, logger.subsystem, message(expr));
            } catch {}
        }
        try {
            expr.Compile().Invoke();
        } catch (Exception e) {
            try {
                logger.error(e.ToString());
            } catch {}
            throw;
        }
    }

    /// <summary>
    /// Takes only the lambda body, so the "() =&gt;" prefix is left out of the logged text.
    /// </summary>
    public static string message<F>(Expression<F> expr) => expr.Body.ToString();
}
}
