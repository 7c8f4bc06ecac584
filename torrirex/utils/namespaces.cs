// Namespaces that files import and that hold nothing they use.
namespace torrirex.Validation { }
namespace torrirex.IO { }
namespace torrirex.Abstractions { }
namespace torrirex.decorators { }
namespace torrirex.diagnostics { }
namespace Framework.Portal.Files { }
