/*
 * Reads string settings from a flat JSON object file beside the executable. There is no cache:
 * each call reads and parses the whole file, so a write such as the one in Program takes effect on
 * the next read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GaldeRo.Utils
{
    /// <summary>
    /// 配置读取：程序目录下的 GaldeRo.config.json，每次读取最新内容
    /// </summary>
    public static class ConfigHelper
    {
        /// <summary>
        /// 配置文件路径
        /// </summary>
        public static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "GaldeRo.config.json");

        /// <summary>
        /// 读取配置项，不存在时抛出异常
        /// </summary>
        public static string ValueItem(string key)
        {
            // A missing file throws FileNotFoundException. A file containing only null leaves
            // items null, and the next line then throws.
            var items = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(ConfigPath));
            // Keys use the dictionary's default comparer, so "platform_url" does not match
            // "PLATFORM_URL".
            if (!items.TryGetValue(key, out string value))
            {
                throw new KeyNotFoundException("配置项不存在：" + key);
            }
            return value;
        }
    }
}
