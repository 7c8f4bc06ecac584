/*
 * Attribute holding an integer version, fixed at construction and exposed read-only.
 */
using System;

namespace torrirex.utils
{
  public class ObjectVersionAttribute: Attribute
  {
    public ObjectVersionAttribute(int version)
    {
      version_ = version;
    }

    public int version
    {
      get { return version_; }
    }

    private readonly int version_;
  }
}
