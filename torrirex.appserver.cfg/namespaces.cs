// Namespaces that files import and that hold nothing they use.
namespace json { }
namespace torrirex.textutils { }
namespace torrirex.Utils { }
namespace torrirex.appserver.sql { }
namespace torrirex.appserver.cfg.serialization { }
