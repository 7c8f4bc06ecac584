/*
 * Tests the logging library through a handler that keeps lines in memory. logger_with builds a
 * logger that writes to a given handler and takes its trace settings from key=value text, and each
 * test then logs and compares the captured lines. Other tests write through file handlers into a
 * fresh temp folder and into the Windows Application event log, and exercise helpers that add
 * BEGIN/END lines, indentation, elapsed time and expression text. memory_handler's indent count is
 * state shared across calls: each stored line is prefixed by indent_ times indent_size spaces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using torrirex.config_file;
using torrirex.logging;
using torrirex.logging.extensions;
using Xunit;

namespace torrirex.tests
{
  /// <summary>
  /// Keeps what it is given, to look at the logger's output.
  /// </summary>
  public class memory_handler : IHandler
  {
    public readonly List<string> lines = new List<string>();
    private int indent_;
    /// <summary>
    /// Level and subsystem are ignored and only the padded message is kept, so assertions compare
    /// bare text; with indent_ 1 and indent_size 2, "x" is stored as "  x".
    /// </summary>
    public void log(LoggingLevel loggingLevel, string subsystem, string message) { lines.Add(new string(' ', indent_ * indent_size) + message); }
    /// <summary>
    /// Adds a signed step, so indent(1) followed by indent(-1) returns to zero; a negative total
    /// would make the padding constructor throw.
    /// </summary>
    public void indent(int indent) { indent_ += indent; }
    public int indent_size { get; set; } = 2;
    public logging_handler_formatter_interface formatter { get; set; }
    public void Dispose() { }
  }

  public class logging_tests
  {
    /// <summary>
    /// The traces are parsed by config_file from key=value lines. Tests clear the handler's lines
    /// after this call and before they assert anything.
    /// </summary>
    internal static ILogger logger_with(IHandler handler, string traces)
    {
      ILogger logger = logger_factory.make_logger();
      logger.add_handler(handler);
      logger.set_traces(config_file.config_file.load(new StringReader(traces)));
      return logger;
    }

    [Fact]
    public void traces_decide_what_is_logged()
    {
      var h = new memory_handler();
      // All=false turns tracing off by default, net=true enables one subsystem and db=0 leaves db
      // off; the assertion below expects Fatal to reach the handler for db all the same.
      var logger = logger_with(h, "All=false\nnet=true\ndb=0\n");
      h.lines.Clear();
      logger.log(LoggingLevel.Info, "net", "to net");
      logger.log(LoggingLevel.Info, "db", "to db");
      logger.log(LoggingLevel.Info, "other", "to other");
      logger.log(LoggingLevel.Fatal, "db", "fatal");
      Assert.Equal(new[] { "to net", "fatal" }, h.lines);
      // Replacing the traces without a second argument drops the earlier net=true, so net is no
      // longer logged.
      logger.set_traces(config_file.config_file.load(new StringReader("db=true")));
      Assert.False(logger.need_logging(LoggingLevel.Info, "net"));
      // With true as the second argument, the expected result is that only All remains stored and
      // need_logging_exact for net is false, even though All=yes now enables every subsystem.
      logger.set_traces(config_file.config_file.load(new StringReader("All=yes")), true);
      Assert.True(logger.need_logging(LoggingLevel.Debug, "other"));
      Assert.False(logger.need_logging_exact("net"));
      Assert.Equal(new[] { "All" }, logger.get_traces().keys);
    }

    [Fact]
    public void named_logger_prefixes_and_console_formats()
    {
      var h = new memory_handler();
      // named_logger puts its name in front of each message, so "x" reaches the handler as "db:
      // x".
      var named = new named_logger("db", logger_with(h, "All=true"));
      h.lines.Clear();
      named.log(LoggingLevel.Info, "s", "x");
      Assert.Equal(new[] { "db: x" }, h.lines);
      // The console format pads the subsystem to 40 characters and then indents the text; with
      // indent 4 the expected result has five spaces before "text".
      Assert.Equal("sub".PadRight(40) + "     text", new console_output_formatter().format_message(LoggingLevel.Info, "sub", "text", 4));
      // message_parser is reached by reflection: it is looked up by name in message_dom's assembly
      // and created with '{', '}' and ',' as its delimiters.
      var parser_type = typeof(torrirex.utils.logging.formatters.message_dom).Assembly.GetType("torrirex.utils.logging.formatters.message_parser");
      var parser = Activator.CreateInstance(parser_type, '{', '}', ',');
      torrirex.utils.logging.formatters.message_dom dom = null;
      // Parsing runs on a background thread joined with a five-second limit, so a parser that
      // never returns on the stray closing brace fails the test instead of hanging the run.
      var parsing = new System.Threading.Thread(() => dom = (torrirex.utils.logging.formatters.message_dom)parser_type.GetMethod("parse", new[] { typeof(string) }).Invoke(parser, new object[] { "a}b{c,d}" })) { IsBackground = true };
      parsing.Start();
      Assert.True(parsing.Join(5000));
      // A "}" with no matching "{" before it is expected to come back as a literal item between
      // "a" and "b".
      Assert.Equal(new object[] { "a", "}", "b" }, dom.items.Take(3));
    }

    [Fact]
    public void file_handler_writes_and_archives()
    {
      string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
      string file = Path.Combine(dir, "app.log");
      // The test expects "first message" to be found in app.old.log by the end, so this handler
      // moves earlier output into an archive file.
      var logger = logger_with(logger_factory.make_file_output_handler(file, 60, 2), "All=true");
      logger.log(LoggingLevel.Info, "s", "first message");
      // A second handler on another file in the same folder; it is disposed before its file is
      // read.
      var other = logger_with(new file_output_handler(Path.Combine(dir, "other.log"), true), "All=true");
      logger.indent(1);
      logger.log(LoggingLevel.Info, "s", "second");
      other.log(LoggingLevel.Info, "s", "flat");
      other.Dispose();
      // The indent set on logger does not reach other, so its last line is the bare "flat".
      Assert.Equal("flat", File.ReadAllLines(Path.Combine(dir, "other.log")).Last());
      logger.indent(-1);
      logger.Dispose();
      string[] lines = File.ReadAllLines(file);
      // The indent of 1 set above gives two leading spaces before "second".
      Assert.EndsWith("  second", lines[lines.Length - 1]);
      Assert.Contains("first message", File.ReadAllText(Path.Combine(dir, "app.old.log")));

      string unique = Path.Combine(dir, "unique.log");
      var handler = (IHandler)new file_output_unique_handler("torrirex_tests", unique);
      handler.log(LoggingLevel.Info, "s", "shared");
      handler.Dispose();
      Assert.Contains("shared", File.ReadAllText(unique));
    }

    [Fact]
    public void event_log_handler_writes_entries()
    {
      // A random source name keeps entries from earlier runs from matching; the test needs a
      // machine with the Application event log.
      string source = "torrirex_tests_" + Guid.NewGuid().ToString("N").Substring(0, 8);
      using (var handler = logger_factory.make_eventlog_output_handler(source))
        handler.log(LoggingLevel.Error, "s", "went wrong");
      using (var log = new EventLog("Application"))
      {
        bool found = false;
        // Every entry is scanned because the log holds entries from many sources; one entry must
        // match source, text and Error type together.
        foreach (EventLogEntry e in log.Entries)
          found |= e.Source == source && e.Message.Contains("went wrong") && e.EntryType == EventLogEntryType.Error;
        Assert.True(found);
      }
    }

    [Fact]
    public void start_end_helper_logs_begin_end_indent_and_time()
    {
      var h = new memory_handler();
      var logger = logger_with(h, "All=true");
      h.lines.Clear();
      var helper = new logging_helper("s", logger);
      // With a name and true, BEGIN and END lines carry that name and the END line the elapsed
      // time; lines logged inside the block are indented by two spaces.
      using (new logger_start_end_helper(helper, "block", true))
        helper.info("inside {0}", 1);
      // Without a name the helper uses the calling method's name; the nested indent_block_helper
      // adds another level, so "deeper" gets four spaces.
      using (new logger_start_end_helper(helper))
      using (new indent_block_helper(helper))
        helper.info("deeper");
      Assert.Equal("BEGIN: block", h.lines[0]);
      Assert.Equal("  inside 1", h.lines[1]);
      Assert.StartsWith("END: block. Time elapsed: ", h.lines[2]);
      // Substring(26) skips "END: block. Time elapsed: ", which is 26 characters, leaving the
      // number; float.Parse reads it in the current culture.
      Assert.True(float.Parse(h.lines[2].Substring(26)) >= 0);
      Assert.Equal(new[] { "BEGIN: start_end_helper_logs_begin_end_indent_and_time", "    deeper", "END: start_end_helper_logs_begin_end_indent_and_time" }, h.lines.GetRange(3, 3));
    }

    [Fact]
    public void expression_logging_logs_text_result_and_errors()
    {
      var h = new memory_handler();
      var helper = new logging_helper("s", logger_with(h, "All=true"));
      h.lines.Clear();
      int two = 2;
      // The expression form logs the expression's text and then "-> value", and returns the value,
      // so it can be used inline.
      Assert.Equal(4, helper.info(() => two * 2));
      // An exception thrown by the expression reaches the caller; the test expects its type name
      // in the fourth captured line.
      Assert.Throws<DivideByZeroException>(() => helper.debug(() => 1 / (two - 2)));
      Assert.Equal("(value(torrirex.tests.logging_tests+<>c__DisplayClass6_0).two * 2)", h.lines[0]);
      Assert.Equal("-> 4", h.lines[1]);
      Assert.Contains("DivideByZeroException", h.lines[3]);
    }
  }
}
