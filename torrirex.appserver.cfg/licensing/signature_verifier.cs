/*
 * Contract for checking a byte signature against the text it covers.
 */
namespace torrirex.appserver.cfg.licensing
{

public interface signature_verifier
{
	bool verify_signature(string text, byte[] signature);
}

}
