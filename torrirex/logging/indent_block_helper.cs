using System;

namespace torrirex.logging
{
  /// <summary>
  /// Utility class for logging with indenting. Increases the indentation level in constructor, decreases in Dispose.
  /// </summary>
  public class indent_block_helper: IDisposable
  {
    /// <summary>
    /// Both fields stay default when the logger is null, so Dispose does nothing in that case.
    /// </summary>
    private readonly int indent_size;
    private readonly ILogger logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="indent_block_helper"/> class with indent size equal to 1. 
    /// </summary>
    /// <param name="logger">Logger which indentation is manipulated.</param>
    public indent_block_helper(ILogger logger): this(logger, 1)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="indent_block_helper"/> class.
    /// </summary>
    /// <param name="logger">Logger which indentation is manipulated.</param>
    /// <param name="indent_size">Indent size.</param>
    public indent_block_helper(ILogger logger, int indent_size)
    {
      if (logger != null)
      {
        this.logger = logger;
        this.indent_size = indent_size;
        // The indent takes effect at construction, so this helper should be created in a using
        // block to make sure Dispose reverses it.
        logger.indent(indent_size);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="indent_block_helper"/> class.
    /// </summary>
    /// <param name="logging_helper">Logger store helper which logger's indentation is manipulated.</param>
    public indent_block_helper(logging_helper logging_helper): this(logging_helper.logger, 1)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="indent_block_helper"/> class.
    /// </summary>
    /// <param name="logging_helper">Logger store helper which logger's indentation is manipulated.</param>
    /// <param name="indent_size">Indent size.</param>
    public indent_block_helper(logging_helper logging_helper, int indent_size): this(logging_helper.logger, indent_size)
    {
    }

    #region IDisposable Members
    public virtual void Dispose()
    {
      if (logger != null)
      {
        // Undoes exactly the amount added in the constructor, which keeps nested blocks balanced
        // if they are disposed in reverse order.
        logger.indent(-indent_size);
      }
    }
    #endregion
  }
}
