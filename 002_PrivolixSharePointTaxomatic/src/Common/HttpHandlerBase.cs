namespace Privolix.SharePoint.Common.HttpHandler
{
    using System.IO.Compression;
    using System.Web;

    /// <summary>
    /// Base of the HTTP handlers: writes the answer to the context in Cache, compressed where the
    /// request accepts it.
    /// </summary>
    public abstract class HttpHandlerBase
    {
        /// <summary>
        /// The HTTP context that the handler answers.
        /// </summary>
        public HttpContext Cache { get; set; }

        /// <summary>
        /// Writes the content with that content type, gzip- or deflate-compressed when the
        /// request's Accept-Encoding allows.
        /// </summary>
        public void WriteCompressedStream(string content, string contentType)
        {
            HttpResponse response = this.Cache.Response;
            string acceptEncoding = this.Cache.Request.Headers["Accept-Encoding"] ?? string.Empty;

            response.ContentType = contentType;
            if (acceptEncoding.Contains("gzip"))
            {
                response.Filter = new GZipStream(response.Filter, CompressionMode.Compress);
                response.AppendHeader("Content-Encoding", "gzip");
            }
            else if (acceptEncoding.Contains("deflate"))
            {
                response.Filter = new DeflateStream(response.Filter, CompressionMode.Compress);
                response.AppendHeader("Content-Encoding", "deflate");
            }

            response.Write(content);
        }
    }
}
