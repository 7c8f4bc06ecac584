using System.Collections.Generic;

namespace torrirex.utils
{
    /// <summary>
    /// A mail as the libraries build it: an HTML body and the images it shows, embedded by cid.
    /// Inside torrirex.utils this name stands before System.Net.Mail.MailMessage, so a receipt
    /// holds this message.
    /// </summary>
    public class MailMessage
    {
        private readonly List<MailEmbeddedImage> embedded_images_ = new List<MailEmbeddedImage>();

        public string HtmlBody { get; set; }

        public IList<MailEmbeddedImage> EmbeddedImages
        {
            get { return embedded_images_; }
        }
    }

    public class MailEmbeddedImage
    {
        public string cid { get; set; }
        public byte[] data { get; set; }
        /// <summary>
        /// The MIME type, e.g. "image/png".
        /// </summary>
        public string type { get; set; }
    }
}
