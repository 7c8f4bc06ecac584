/*
 * Tests assorted utilities: method calls intercepted through a Castle DynamicProxy and logged
 * according to decorator attributes, external processes run with output capture and timeouts,
 * directory copy and delete, MIME type lookup by extension and by leading bytes, embedding images
 * in HTML mail as cid attachments, the pipe message format, the remote logger and remote
 * exception, XSLT extension functions and the current process user. The proxy test installs the
 * memory-backed logger through application.initialize and puts a nop_logger back in finally. The
 * process tests call /bin/sh, /bin/true and /bin/sleep, so they need a Unix-like system.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Castle.DynamicProxy;
using torrirex.logging;
using torrirex.utils;
using torrirex.utils.decorators;
using torrirex.utils.logging.pipe_logger;
using torrirex.utils.mail;
using torrirex.utils.mimetypes;
using torrirex.utils.xslt;
using Xunit;

namespace torrirex.tests
{
  /// <summary>
  /// Castle's interface proxy with target needs an interface; calls go through it to
  /// decorated_calculator.
  /// </summary>
  public interface calculator
  {
    int divide(int a, int b);
  }

  public class utility_helpers_tests
  {
    [Fact]
    public void proxy_calls_are_logged_with_arguments_results_and_exceptions()
    {
      var h = new memory_handler();
      var logger = logging_tests.logger_with(h, "All=true");
      // The logged lines show that the interceptor writes through the logger given to
      // application.initialize.
      application.initialize(logger);
      try
      {
        var target = new decorated_calculator();
        // Each call passes through decorator_interceptor to target; what gets logged depends on
        // the logger_decorator attribute on decorated_calculator.divide.
        var proxy = new ProxyGenerator().CreateInterfaceProxyWithTarget<calculator>(target, new decorator_interceptor());
        h.lines.Clear();
        Assert.Equal(3, proxy.divide(7, 2));
        // The first line names class and method and lists each argument as name: value, wrapped in
        // ‹ › with ⌐ after each one.
        Assert.Equal("decorated_calculator.divide(‹a: 7⌐b: 2⌐›)", h.lines[0]);
        // The second line reports the result; integer division of 7 by 2 gives 3.
        Assert.StartsWith("... done. (divide -> 3) . Time elapsed: ", h.lines[1]);
        h.lines.Clear();
        Assert.Throws<DivideByZeroException>(() => proxy.divide(1, 0));
        // The exception is logged and still thrown to the caller.
        Assert.Contains(h.lines, l => l.Contains("DivideByZeroException"));
      }
      finally
      {
        // Puts back a do-nothing logger, so later code stops writing to this test's handler.
        application.initialize(new application.nop_logger());
      }
    }

    public class decorated_calculator : calculator
    {
      [logger_decorator("calc", LoggingMode.Arguments | LoggingMode.Exceptions)]
      public int divide(int a, int b) { return a / b; }
    }

    [Fact]
    public void processes_run_with_output_exit_code_and_timeout()
    {
      string output, error;
      // exec returns the exit code and hands back stdout and stderr separately; the shell writes
      // one line to each and exits with 3.
      Assert.Equal(3, system.exec("/bin/sh", "-c \"echo out; echo err >&2; exit 3\"", out output, out error));
      Assert.Equal("out\n", output);
      Assert.Equal("err\n", error);
      Assert.Equal(0, system.exec("/bin/true", "", Path.GetTempPath()));
      // When the time limit passes before the process ends, exec throws TimeoutException with the
      // program named in the message.
      Assert.Contains("/bin/sleep", Assert.Throws<TimeoutException>(() => system.exec("/bin/sleep", "5", null, TimeSpan.FromMilliseconds(200))).Message);
      // The result records whether the process exited, its exit code and its stdout, which is
      // expected with the final newline trimmed.
      var done = system.simple_execute("/bin/sh", "/", new[] { "-c", "echo one; echo two; echo bad >&2; exit 4" }, TimeSpan.FromSeconds(10));
      Assert.True(done.exited);
      Assert.Equal(4, done.exit_code);
      Assert.Equal("one\ntwo", done.stdout);
      // check_throw turns a nonzero exit into an Exception whose message is the stderr text, here
      // "bad".
      Assert.Equal("bad", Assert.Throws<Exception>(() => system.check_throw(done, "/bin/sh", TimeSpan.FromSeconds(10))).Message);
      var killed = system.simple_execute("/bin/sleep", "/", new[] { "5" }, TimeSpan.FromMilliseconds(200));
      // A process still running at the limit is reported with exited false, and check_throw turns
      // that into TimeoutException.
      Assert.False(killed.exited);
      Assert.Throws<TimeoutException>(() => system.check_throw(killed, "/bin/sleep", TimeSpan.FromMilliseconds(200)));
      // process_reader accepts any TextReader; here it reads a StringReader to its end.
      using (var reader = new process_reader(new StringReader("line 1\nline 2\n")))
      {
        reader.WaitForExit();
        Assert.Equal("line 1\nline 2\n", reader.Output.Replace("\r\n", "\n"));
      }
      // endless_reader never runs out, so only stop can end the reading; the length check after a
      // pause shows that nothing more is appended.
      var endless = new process_reader(new endless_reader());
      endless.stop();
      endless.WaitForExit();
      int length = endless.Output.Length;
      System.Threading.Thread.Sleep(50);
      Assert.Equal(length, endless.Output.Length);
    }

    class endless_reader : TextReader
    {
      /// <summary>
      /// Never returns null, so a loop over ReadLine never sees the end of input.
      /// </summary>
      public override string ReadLine() { return "x"; }
    }

    [Fact]
    public void directories_are_copied_and_deleted_with_read_only_files()
    {
      string src = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Path.Combine(src, "sub"));
      File.WriteAllText(Path.Combine(src, "sub", "a.txt"), "a");
      File.WriteAllText(Path.Combine(src, "b.log"), "b");
      // A read-only file, to check that deleting the tree still removes it.
      File.SetAttributes(Path.Combine(src, "b.log"), FileAttributes.ReadOnly);
      string dst = src + "_copy";
      // Only files matching the patterns are copied, subfolders included: a.txt is copied and
      // b.log is not.
      system.copy_directory(src, dst, new[] { "*.txt" });
      Assert.True(File.Exists(Path.Combine(dst, "sub", "a.txt")));
      Assert.False(File.Exists(Path.Combine(dst, "b.log")));
      string cwd = Environment.CurrentDirectory;
      try
      {
        Environment.CurrentDirectory = Path.GetTempPath();
        // A relative name, resolved against the temp folder made current just above; finally
        // restores the previous directory.
        system.delete_directory(Path.GetFileName(src));
      }
      finally
      {
        Environment.CurrentDirectory = cwd;
      }
      Assert.False(Directory.Exists(src));
      // Calling it on a folder that no longer exists does not throw.
      system.delete_directory_if_exists(src);
      system.delete_file(Path.Combine(dst, "sub", "a.txt"));
      Assert.False(File.Exists(Path.Combine(dst, "sub", "a.txt")));
    }

    [Fact]
    public void mime_types_by_name_and_by_magic_bytes()
    {
      // Extension lookup ignores case; a Uri uses its path's extension, and an unknown extension
      // gives null.
      Assert.Equal("image/png", mime_types.get_mime_type("Photo.PNG").name);
      Assert.Equal("application/pdf", mime_types.get_mime_type(new Uri("http://h/a/b.pdf")).name);
      Assert.Null(mime_types.get_mime_type("file.unknownext"));
      // Bytes taken as a PNG header; they are converted to sbyte because the byte overloads take
      // sbyte arrays.
      var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0 };
      Assert.Equal("image/png", mime_types.get_mime_type(Array.ConvertAll(png, b => (sbyte)b)).name);
      // With no known extension the bytes decide; with a known one such as .txt the name wins over
      // PNG bytes.
      Assert.Equal("image/gif", mime_types.get_mime_type("noext", Array.ConvertAll(Encoding.ASCII.GetBytes("GIF89a.."), b => (sbyte)b)).name);
      Assert.Equal("text/plain", mime_types.get_mime_type("a.txt", Array.ConvertAll(png, b => (sbyte)b)).name);
      Assert.Equal("image/jpeg", mime_types.for_name("image/jpeg").name);
      // for_name lists the type's extensions, jpg first.
      Assert.Equal(new[] { "jpg", "jpeg", "jpe" }, mime_types.for_name("image/jpeg").extensions);
    }

    class mapper : application_map_path_interface
    {
      public string dir;
      /// <summary>
      /// Maps ~/img/a.jpg to dir/img/a.jpg by dropping the tilde and the leading slash.
      /// </summary>
      public string map_path(application_rooted_path path) { return Path.Combine(dir, path.without_tilde().TrimStart('/')); }
    }

    class counter : cid_generator_interface
    {
      int n;
      /// <summary>
      /// Gives cid1, cid2 and so on, so the expected HTML is predictable.
      /// </summary>
      public string make_cid() { return "cid" + (++n); }
    }

    [Fact]
    public void images_are_embedded_as_cid_attachments_and_remapped()
    {
      string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Path.Combine(dir, "img"));
      File.WriteAllBytes(Path.Combine(dir, "img", "a.jpg"), new byte[] { 1, 2, 3 });
      var message = new MailMessage { HtmlBody = "<p><img src='~/img/a.jpg'> <img src=\"http://x/b.png\"></p>" };
      // Only the application-rooted image is embedded and the http one is left as is; the single
      // quotes around its src come back as double quotes.
      new embed_images(new mapper { dir = dir }, new counter()).embed(message);
      Assert.Equal("<p><img src=\"cid:cid1\"> <img src=\"http://x/b.png\"></p>", message.HtmlBody);
      var image = Assert.Single(message.EmbeddedImages);
      Assert.Equal("cid1", image.cid);
      Assert.Equal(new byte[] { 1, 2, 3 }, image.data);
      Assert.Equal("image/jpeg", image.type);
      // Sources starting with the prefix are rewritten through the callback, so ~/img/a.png
      // becomes /app/img/a.png; no mapper or generator is needed for this.
      Assert.Equal("<img src=\"/app/img/a.png\">", new embed_images(null, null).remap_images("<img src='~/img/a.png'>", "~/", s => "/app/" + s.Substring(2)));
      // The generated cid is expected to be 32 characters long.
      Assert.Equal(32, new guid_cid_generator().make_cid().Length);
    }

    [Fact]
    public void pipe_messages_remote_logger_and_remote_exception()
    {
      // A round trip through the string form keeps level, subsystem and a message containing <, >
      // and &.
      var m = pipe_message_serializer.string2message(pipe_message_serializer.message2string(
        new pipe_message_serializer.logging_message(LoggingLevel.Warning, "sub", "a <b> & c")));
      Assert.Equal(LoggingLevel.Warning, m.level);
      Assert.Equal("sub", m.subsystem);
      Assert.Equal("a <b> & c", m.message);
      var h = new memory_handler();
      // remote_logger passes calls to the wrapped logger, so the line arrives unchanged and
      // need_logging follows that logger's traces.
      var remote = new remote_logger(logging_tests.logger_with(h, "All=true"));
      h.lines.Clear();
      remote.log(LoggingLevel.Info, "s", "through");
      Assert.Equal(new[] { "through" }, h.lines);
      Assert.True(remote.need_logging(LoggingLevel.Info, "s"));
      Exception inner;
      // Thrown and caught so that the inner exception carries a stack trace.
      try { throw new InvalidOperationException("inner"); } catch (Exception e) { inner = e; }
      var ex = new remote_exception(new ApplicationException("outer", inner));
      var stream = new MemoryStream();
      // A BinaryFormatter round trip: remote_exception is expected to survive it with the
      // exception chain kept and Message prefixed by remote_exception::.
      new BinaryFormatter().Serialize(stream, ex);
      stream.Position = 0;
      var back = (remote_exception)new BinaryFormatter().Deserialize(stream);
      Assert.Equal("remote_exception::outer", back.Message);
      // find_source_exception reaches the innermost exception and reports its type by full name.
      Assert.Equal("System.InvalidOperationException", back.original_exection_data.find_source_exception().type);
      Assert.NotNull(back.original_exection_data.find_exception<InvalidOperationException>());
    }

    [Fact]
    public void xslt_extension_functions_run_from_a_stylesheet()
    {
      // The stylesheet calls extension functions in namespace urn:x and writes each result in
      // brackets, so the output shows them in order.
      const string xsl = @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:x='urn:x'>
  <xsl:output method='text'/>
  <xsl:template match='/r'>[<xsl:value-of select=""x:replace(string(@v), 'a', 'b')""/>][<xsl:value-of select='x:hilight_class1(false(), i)'/>][<xsl:value-of select='x:hilight_class0(true())'/>][<xsl:value-of select='x:hilight_class1(false(), @none)'/>][<xsl:value-of select=""x:wrap_text(5, 'hello big world')""/>]</xsl:template>
</xsl:stylesheet>";
      var transform = new XslCompiledTransform();
      transform.Load(XmlReader.Create(new StringReader(xsl)));
      var args = new XsltArgumentList();
      args.AddExtensionObject("urn:x", new xslt_extensions());
      var output = new StringWriter();
      // Expected: replace turns aaa into bbb; hilight_class1 with the i element and hilight_class0
      // with true give a yellow background; a missing node gives nothing; wrap_text(5, ...) breaks
      // at spaces into lines of at most 5 characters.
      transform.Transform(new XPathDocument(new StringReader("<r v='aaa'><i added='1'/></r>")), args, output);
      Assert.Equal("[bbb][background-color:#FFFFCC;][background-color:#FFFFCC;][][hello" + Environment.NewLine + "big" + Environment.NewLine + "world]", output.ToString());
      // Called directly: true and true give a line-through style, and false with a plain string
      // gives an empty string.
      Assert.Equal("text-decoration:line-through;", xslt_extensions.hilight_class(true, true));
      Assert.Equal("", xslt_extensions.hilight_class(false, "plain"));
    }

    [Fact]
    public void process_user_comes_from_the_account_running_it()
    {
      // EndsWith allows text before the user name, such as a domain.
      Assert.EndsWith(Environment.UserName, new std_process_info_provider().user_name);
    }
  }
}
