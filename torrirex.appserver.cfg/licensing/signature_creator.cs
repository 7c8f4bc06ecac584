/*
 * Contract for producing a byte signature over a text string.
 */
namespace torrirex.appserver.cfg.licensing
{

public interface signature_creator
{
	byte[] create_signature(string text);
}

}
