/*
 * Static HTTP helpers for a device's CGI interface at a given host: login and logout, group
 * activation, group metadata and value reads, single tag writes and a project-name query. Every
 * call builds its own HttpClient with its own timeout and sends one GET. Authenticated calls carry
 * the session token as an IDALToken cookie. Any exception thrown while sending, such as a timeout
 * or refused connection, becomes a 409 Conflict response, so callers only check the status code
 * and own the returned response.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Pgdx
{
    public static class PgdxApi
    {
        #region Const

        const string HTTP_METHOD_POST = "POST";

        const string HTTP_METHOD_HEAD = "HEAD";

        const string HTTP_METHOD_GET = "GET";

        const string HTTP_METHOD_PUT = "PUT";

        const string HTTP_METHOD_PATCH = "PATCH";

        const string DEFAULT_GROUP_NAME = "AppGrp";

        #endregion

        #region PGDX登录和登出

        /// <summary>
        /// Gets the token.
        /// </summary>
        /// <returns>The token.</returns>
        /// <param name="ip">Ip.</param>
        /// <param name="name">Name.</param>
        /// <param name="password">Password.</param>
        public static async Task<HttpResponseMessage> GetToken(string ip, string name, string password)
        {
            // The default-user login is used only when both name and password are blank. If just
            // one is blank, an empty string is sent in its place.
            if(string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(password))
            {
                return await GetToken(ip);
            }
            using HttpClient httpClient = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(3000)
            };
            HttpMethod httpMethod = new HttpMethod(HTTP_METHOD_GET);
            // Credentials go in the query string, escaped with EscapeDataString so characters such
            // as & or = in a password stay inside their parameter.
            Uri uri = new Uri($"http://{ip}/cgi/login?username={Uri.EscapeDataString(name ?? string.Empty)}&password={Uri.EscapeDataString(password ?? string.Empty)}");
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(httpMethod, uri);
            try
            {
                // ResponseContentRead buffers the whole body before returning, so the content can
                // still be read after the using statement disposes the client.
                return await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                // This 409 is built locally, and a caller cannot tell it from a 409 sent by the
                // device.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        /// <summary>
        /// Gets the token.
        /// </summary>
        /// <returns>The token.</returns>
        /// <param name="ip">Ip.</param>
        public static async Task<HttpResponseMessage> GetToken(string ip)
        {
            using HttpClient httpClient = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(3000)
            };
            HttpMethod httpMethod = new HttpMethod(HTTP_METHOD_GET);
            // This logs in without credentials through the device's default-user endpoint, with
            // the same 3 s timeout as the credential login.
            Uri uri = new Uri($"http://{ip}/cgi/loginDefaultUser");
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(httpMethod, uri);
            try
            {
                return await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        /// <summary>
        /// Logout the specified ip.
        /// </summary>
        /// <returns>The logout.</returns>
        /// <param name="ip">Ip.</param>
        public static async Task<HttpResponseMessage> Logout(string ip)
        {
            using HttpClient httpClient = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(1000)
            };
            // Logout gets a shorter 1 s timeout than the login calls.
            HttpMethod httpMethod = new HttpMethod(HTTP_METHOD_GET);
            Uri uri = new Uri($"http://{ip}/cgi/logout");
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(httpMethod, uri);
            try
            {
                return await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        #endregion

        #region 组 

        public static async Task<HttpResponseMessage> ActivateGroup(string ip, string token, string groupName = DEFAULT_GROUP_NAME)
        {
            // A fresh CookieContainer per call means no cookies carry over between requests; only
            // the token added below is sent.
            var cookieContainer = new CookieContainer();
            using HttpClient httpClient = new HttpClient(new HttpClientHandler
            {
                CookieContainer = cookieContainer
            })
            {
                Timeout = TimeSpan.FromMilliseconds(3000)
            };

            HttpMethod httpMethod = new HttpMethod(HTTP_METHOD_GET);
            // n=1 asks for one group, named in gr1. When groupName is omitted, the default group
            // AppGrp is used.
            Uri uri = new Uri($"http://{ip}/cgi/activateGroups?n=1&gr1={Uri.EscapeUriString(groupName)}"); 
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(httpMethod, uri);
            // A null token sends the request with no cookie at all.
            if (token != null)
            {
                // The cookie is scoped to this request's URI, so the handler attaches it to this
                // request.
                cookieContainer.Add(uri, new Cookie("IDALToken", token));
            }
            try
            {
                return await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        public static async Task<HttpResponseMessage> DeactivateGroup(string ip, string token, string groupName = DEFAULT_GROUP_NAME)
        {
            var cookieContainer = new CookieContainer();
            using HttpClient httpClient = new HttpClient(new HttpClientHandler
            {
                CookieContainer = cookieContainer
            })
            {
                // Deactivation has the same request shape as activation but times out after 1 s
                // instead of 3 s.
                Timeout = TimeSpan.FromMilliseconds(1000)
            };
            
            HttpMethod httpMethod = new HttpMethod(HTTP_METHOD_GET);
            Uri uri = new Uri($"http://{ip}/cgi/deactivateGroups?n=1&gr1={Uri.EscapeUriString(groupName)}");
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(httpMethod, uri);
            if (token != null)
            {
                cookieContainer.Add(uri, new Cookie("IDALToken", token));
            }
            try
            {
                return await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        #endregion

        #region 变量

        public static async Task<HttpResponseMessage> GetParametersMetadata(string ip, string token, string groupName = DEFAULT_GROUP_NAME)
        {
            var cookieContainer = new CookieContainer();
            using HttpClient httpClient = new HttpClient(new HttpClientHandler
            {
                CookieContainer = cookieContainer
            })
            {
                // Metadata reads get a two-minute timeout (2 * 60 * 1000 ms), far longer than any
                // other call here.
                Timeout = TimeSpan.FromMilliseconds(2 * 60 * 1000)
            };

            HttpMethod httpMethod = new HttpMethod(HTTP_METHOD_GET);
            // This requests five fields (fn=5) for each parameter of the group: comment, type,
            // name, accessMode and URI.
            Uri uri = new Uri($"http://{ip}/cgi/readGroupMetadata.json?&n=1&gr1={Uri.EscapeUriString(groupName)}&fn=5&f1=comment&f2=type&f3=name&f4=accessMode&f5=URI");
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(httpMethod, uri);
            if (token != null)
            {
                cookieContainer.Add(uri, new Cookie("IDALToken", token));
            }
            try
            {
                return await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }
        public static async Task<HttpResponseMessage> GetParametersValue(string ip, string token, string groupName = DEFAULT_GROUP_NAME)
        {
            var cookieContainer = new CookieContainer();
            using HttpClient httpClient = new HttpClient(new HttpClientHandler
            {
                CookieContainer = cookieContainer
            })
            {
                // Reads of the whole group's values time out after 30 s.
                Timeout = TimeSpan.FromMilliseconds(30 * 1000)
            };

            HttpMethod httpMethod = new HttpMethod(HTTP_METHOD_GET);
            // returnType=true asks for each tag's type along with its value, and returnTS=false
            // leaves out timestamps. PgdxManager parses this response into its gs and tgs classes.
            Uri uri = new Uri($"http://{ip}/cgi/readGroups.json?returnType=true&returnTS=false&n=1&gr1={Uri.EscapeUriString(groupName)}");
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(httpMethod, uri);
            if (token != null)
            {
                cookieContainer.Add(uri, new Cookie("IDALToken", token));
            }
            try
            {
                return await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        public static async Task<HttpResponseMessage> SetParameterValue(string ip, string token, string name, object value)
        {
            var cookieContainer = new CookieContainer();
            using HttpClient httpClient = new HttpClient(new HttpClientHandler
            {
                CookieContainer = cookieContainer
            })
            {
                Timeout = TimeSpan.FromMilliseconds(3000)
            };

            HttpMethod httpMethod = new HttpMethod(HTTP_METHOD_GET);
            // This writes one tag (n=1), named by t1 with value v1. The value is formatted with
            // its own ToString, so a float follows the current culture's decimal separator. A null
            // name or value throws here, before the try, and reaches the caller.
            Uri uri = new Uri($"http://{ip}/cgi/writeTags?returnValue=BOOL&n=1&t1={Uri.EscapeDataString(name)}&v1={Uri.EscapeDataString(value.ToString())}");
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(httpMethod, uri);
            if (token != null)
            {
                cookieContainer.Add(uri, new Cookie("IDALToken", token));
            }
            try
            {
                return await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }
        #endregion

        #region Default Info

        public static async Task<HttpResponseMessage> GetProjectName(string ip)
        {
            using HttpClient httpClient = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(3000)
            };
            HttpMethod httpMethod = new HttpMethod(HTTP_METHOD_GET);
            // This reads one property without a token. As in every call here, a malformed ip makes
            // the Uri constructor throw outside the try, so that error reaches the caller rather
            // than becoming 409.
            Uri uri = new Uri($"http://{ip}/cgi/getProperties?n=1&it1=projectName");
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(httpMethod, uri);
            try
            {
                return await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        #endregion
    }
}
