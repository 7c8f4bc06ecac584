using System;
using System.Linq;
using torrirex.utils;

namespace torrirex.logging
{
  /// <summary>
  /// Helper class for logging, which logs message "begin_message" in constructor and message "end_message" in Dispose method.
  /// </summary>
  public class logger_start_end_helper: IDisposable
  {
    /// <summary>
    /// Created only when profile is true; Dispose reads it only on that path.
    /// </summary>
    private PerfCounter counter;

    private indent_block_helper indent_block_;
    private ILogger logger;
    private readonly string subsystem;
    private readonly Func<string> end_message;
	  private readonly bool profile;

    public logger_start_end_helper(ILogger logger, string subsystem, string begin_message, Func<string> end_message, int indent_inner, bool profile)
    {
      if (logger != null)
      {
        this.logger = logger;
	      if (profile)
	      {
		      counter = new PerfCounter();
		      counter.Start();
	      }
		  this.profile = profile;
        this.subsystem = subsystem;
        this.end_message = end_message;
        // The begin message is always passed to log. The indent below is added only when Info
        // logging is enabled for the subsystem, so a disabled level never leaves the indent
        // shifted.
        logger.log(LoggingLevel.Info, subsystem, begin_message);
        if (logger.need_logging(LoggingLevel.Info, subsystem) && indent_inner > 0)
        {
          indent_block_ = new indent_block_helper(logger, indent_inner);
        }
      }
    }

    /// <summary>
    /// The string is captured in a lambda so that every constructor shares the delayed end_message
    /// path.
    /// </summary>
    public logger_start_end_helper(ILogger logger, string subsystem, string begin_message, string end_message, int indent_inner, bool profile): 
      this(logger, subsystem, begin_message, () => end_message, indent_inner, profile)
    {
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="logger_start_end_helper"/> class.
    /// </summary>
    /// <param name="logger">Logger object reference.</param>
    /// <param name="subsystem">Subsystem used for filtration.</param>
    /// <param name="begin_message">Begin message.</param>
    /// <param name="end_message">End message.</param>
    public logger_start_end_helper(ILogger logger, string subsystem, string begin_message, string end_message): this(logger, subsystem, begin_message, end_message, false)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="logger_start_end_helper"/> class.
    /// </summary>
    /// <param name="logger">Logger object reference.</param>
    /// <param name="subsystem">Subsystem used for filtration.</param>
    /// <param name="begin_message">Begin message.</param>
    /// <param name="end_message">End message.</param>
    /// <param name="profile">Profile block measurments flag</param>
    public logger_start_end_helper(ILogger logger, string subsystem, string begin_message, string end_message, bool profile): this(logger, subsystem, begin_message, end_message, 1, profile)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="logger_start_end_helper"/> class.
    /// </summary>
    /// <param name="logger">Logger object reference.</param>
    /// <param name="subsystem">Subsystem used for filtration.</param>
    /// <param name="begin_message">Begin message.</param>
    /// <param name="end_message">End message.</param>
    /// <param name="indent_inner">Indention level for messages logged by current attribute's "logger" object.</param>
    public logger_start_end_helper(ILogger logger, string subsystem, string begin_message, string end_message, int indent_inner): this(logger, subsystem, begin_message, end_message, indent_inner, false)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="logger_start_end_helper"/> class.
    /// </summary>
    /// <param name="logger">Logger object reference.</param>
    /// <param name="subsystem">Subsystem used for filtration.</param>
    /// <param name="block_message">Block message - prefix "BEGIN: " added to begin message and prefix "END: " added to end message.</param>
    /// <param name="profile">Profile block measurments flag</param>
    public logger_start_end_helper(ILogger logger, string subsystem, string block_message, bool profile): this(logger, subsystem, "BEGIN: " + block_message, "END: " + block_message, profile)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="logger_start_end_helper"/> class.
    /// </summary>
    /// <param name="logger">Logger object reference.</param>
    /// <param name="subsystem">Subsystem used for filtration.</param>
    /// <param name="block_message">Block message - prefix "BEGIN: " added to begin message and prefix "END: " added to end message.</param>
    /// <param name="profile">Profile block measurments flag</param>
    /// <param name="indent_inner">Indention level for messages logged by current attribute's "logger" object.</param>
    public logger_start_end_helper(ILogger logger, string subsystem, string block_message, int indent_inner, bool profile): this(logger, subsystem, "BEGIN: " + block_message, "END: " + block_message, indent_inner, profile)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="logger_start_end_helper"/> class.
    /// </summary>
    /// <param name="logger">Logger object reference.</param>
    /// <param name="subsystem">Subsystem used for filtration.</param>
    /// <param name="block_message">Block message - prefix "BEGIN: " added to begin message and prefix "END: " added to end message.</param>
    /// <param name="indent_inner">Indention level for messages logged by current attribute's "logger" object.</param>
    public logger_start_end_helper(ILogger logger, string subsystem, string block_message, int indent_inner): this(logger, subsystem, "BEGIN: " + block_message, "END: " + block_message, indent_inner)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="logger_start_end_helper"/> class.
    /// </summary>
    /// <param name="logging_helper">Logger store helper.</param>
    /// <param name="begin_message">Begin message.</param>
    /// <param name="end_message">End message.</param>
    /// <param name="indent_inner">Indention level for messages logged by current attribute's "logger" object.</param>
    public logger_start_end_helper(logging_helper logging_helper, string begin_message, string end_message, int indent_inner): this(logging_helper.logger, logging_helper.subsystem, begin_message, end_message, indent_inner, false)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="logger_start_end_helper"/> class.
    /// </summary>
    /// <param name="logging_helper">Logger store helper.</param>
    /// <param name="begin_message">Begin message.</param>
    /// <param name="end_message">End message.</param>
    public logger_start_end_helper(logging_helper logging_helper, string begin_message, string end_message): this(logging_helper.logger, logging_helper.subsystem, begin_message, end_message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="logger_start_end_helper"/> class.
    /// </summary>
    /// <param name="logging_helper">Logger store helper.</param>
    /// <param name="begin_message">Begin message.</param>
    /// <param name="end_message">End message.</param>
    /// <param name="profile">Profile block measurments flag</param>
    public logger_start_end_helper(logging_helper logging_helper, string begin_message, string end_message, bool profile): this(logging_helper.logger, logging_helper.subsystem, begin_message, end_message, profile)
    {
    }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="logger_start_end_helper"/> class.
    /// </summary>
    /// <param name="logging_helper">Logger store helper.</param>
    /// <param name="block_message">Block message - prefix "BEGIN: " added to begin message and prefix "END: " added to end message.</param>
    public logger_start_end_helper(logging_helper logging_helper, string block_message): this(logging_helper.logger, logging_helper.subsystem, "BEGIN: " + block_message, "END: " + block_message)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="logger_start_end_helper"/> class.
    /// </summary>
    /// <param name="logging_helper">Logger store helper.</param>
    public logger_start_end_helper(logging_helper logging_helper): this(logging_helper, debugging.iterate_stack(new System.Diagnostics.StackTrace()).ToArray()[1].GetMethod().Name)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="logger_start_end_helper"/> class.
    /// </summary>
    /// <param name="logging_helper">Logger store helper.</param>
    /// <param name="block_message">Block message - prefix "BEGIN: " added to begin message and prefix "END: " added to end message.</param>
    /// <param name="indent_inner">Indention level for messages logged by current attribute's "logger" object.</param>
    public logger_start_end_helper(logging_helper logging_helper, string block_message, int indent_inner): this(logging_helper.logger, logging_helper.subsystem, "BEGIN: " + block_message, "END: " + block_message, indent_inner)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="logger_start_end_helper"/> class.
    /// </summary>
    /// <param name="logging_helper">Logger store helper.</param>
    /// <param name="block_message">Block message - prefix "BEGIN: " added to begin message and prefix "END: " added to end message.</param>
    /// <param name="indent_inner">Indention level for messages logged by current attribute's "logger" object.</param>
    /// <param name="profile">Profile block measurments flag</param>
    public logger_start_end_helper(logging_helper logging_helper, string block_message, int indent_inner, bool profile): this(logging_helper.logger, logging_helper.subsystem, "BEGIN: " + block_message, "END: " + block_message, indent_inner, profile)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="logger_start_end_helper"/> class.
    /// </summary>
    /// <param name="logging_helper">Logger store helper.</param>
    /// <param name="block_message">Block message - prefix "BEGIN: " added to begin message and prefix "END: " added to end message.</param>
    /// <param name="profile">Profile block measurments flag</param>
    public logger_start_end_helper(logging_helper logging_helper, string block_message, bool profile): this(logging_helper.logger, logging_helper.subsystem, "BEGIN: " + block_message, "END: " + block_message, profile)
    {
    }

    /// <summary>
    /// A null logger marks the helper as inactive or already disposed. Because logger is cleared at
    /// the end, a second Dispose logs nothing.
    /// </summary>
    public void Dispose()
    {
      if (logger == null)
      {
        return;
      }
      // The indent is removed before the end message, so the END line lines up with the BEGIN
      // line.
      if (indent_block_ != null)
      {
        indent_block_.Dispose();
        indent_block_ = null;
      }
      if(profile)
      {
	      // In profile mode the end line is logged even when end_message returns empty, with the
	      // elapsed time appended.
	      float time_elapsed = counter.Finish();
	      logger.log(LoggingLevel.Info, subsystem, string.Format("{0}. Time elapsed: {1}", end_message(), time_elapsed));
      }
      else if ((end_message() ?? "") != "")
      {
        logger.log(LoggingLevel.Info, subsystem, end_message());
      }
      
      logger = null;
    }
  }
}
