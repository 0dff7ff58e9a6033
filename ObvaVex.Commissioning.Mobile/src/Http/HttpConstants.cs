/*
 * String names of the HTTP methods, kept as constants so every request spells each method the same
 * way.
 */
namespace ObvaVex.Commissioning.Mobile.Http
{
    public static class HttpConstants
    {
        public const string HTTP_METHOD_POST = "POST";

        public const string HTTP_METHOD_HEAD = "HEAD";

        public const string HTTP_METHOD_GET = "GET";

        public const string HTTP_METHOD_PUT = "PUT";

        public const string HTTP_METHOD_PATCH = "PATCH";
    }
}
