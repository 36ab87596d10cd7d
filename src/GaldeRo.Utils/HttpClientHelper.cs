/*
 * Sends synchronous HTTP POSTs through one shared HttpClient and looks up base URLs from config.
 * BasePlat and SystemHelper read the config file again on every call, so a changed URL takes
 * effect on the next request.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace GaldeRo.Utils
{
    /// <summary>
    /// HTTP 请求
    /// </summary>
    public class HttpClientHelper
    {
        /// <summary>
        /// Static, so each new HttpClientHelper() made by callers reuses one client and its
        /// connection pool.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// POST 请求，返回响应内容；响应失败时抛出异常
        /// </summary>
        public string Post(string url, HttpContent content, Dictionary<string, string> headers)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // These are request headers; a content header such as Content-Type makes Add
                    // throw InvalidOperationException and belongs on the HttpContent.
                    request.Headers.Add(header.Key, header.Value);
                }
            }
            // Send blocks the calling thread until the response headers arrive.
            HttpResponseMessage response = Client.Send(request);
            // A non-2xx status throws HttpRequestException before the body is read.
            response.EnsureSuccessStatusCode();
            // .Result blocks, and a read failure surfaces wrapped in AggregateException.
            return response.Content.ReadAsStringAsync().Result;
        }
    }

    /// <summary>
    /// 基础平台
    /// </summary>
    public static class BasePlat
    {
        /// <summary>
        /// 基础平台地址（配置 PLATFORM_URL）
        /// </summary>
        public static string GetServerAddr()
        {
            return ConfigHelper.ValueItem("PLATFORM_URL");
        }
    }

    /// <summary>
    /// 子系统地址
    /// </summary>
    public static class SystemHelper
    {
        /// <summary>
        /// 子系统地址（配置 编号_URL，如 P14_URL）
        /// </summary>
        public static string GetSysUrl(string sysId)
        {
            // For example, "P14" reads "P14_URL".
            return ConfigHelper.ValueItem(sysId + "_URL");
        }
    }
}
