/*
 * Reads and writes the UI language as the Language key under [General] in Settings.ini beside the
 * executable, and applies a culture code to WPFLocalizeExtension's LocalizeDictionary.
 * LoadLanguageConfig just delegates to GetLanguageFromIni, which falls back to AppConf.Lang.
 * SaveLanguageConfig changes or adds one line and keeps every other line. Saving and applying are
 * separate calls, so changing the language at run time needs both.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using WPFLocalizeExtension.Engine;

namespace OctoIsBusyApp.Core
{
    public class LanguageManager
    {
        /// <summary>
        /// 应用语言
        /// </summary>
        /// <param name="langCode"></param>
        public static void ApplyLanguage(string langCode)
        {
            // Setting the shared LocalizeDictionary culture switches localized lookups app-wide to
            // that culture.
            LocalizeDictionary.Instance.Culture = new CultureInfo(langCode);
        }

        public static string LoadLanguageConfig()
        {
            return GetLanguageFromIni();
        }

        /// <summary>
        /// 保存当前语言设置到 Settings.ini 的 [General] 区段下的 Language 键
        /// </summary>
        /// <param name="langCode">语言代码，如 "en-US"</param>
        public static void SaveLanguageConfig(string langCode)
        {
            // Same path as GetLanguageFromIni, so a saved value is the one read back on the next
            // load.
            string iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.ini");

            // 定义编码方式，建议保存为 UTF-8
            var encoding = Encoding.UTF8;

            // 如果文件不存在，则创建并写入默认配置
            if (!File.Exists(iniPath))
            {
                // A missing file is created containing only the [General] header and the Language
                // line.
                var sb = new StringBuilder();
                sb.AppendLine("[General]");
                sb.AppendLine($"Language={langCode}");
                File.WriteAllText(iniPath, sb.ToString(), encoding);
                return;
            }

            // 如果文件已存在，则逐行处理以保留其他内容
            var lines = File.ReadAllLines(iniPath).ToList();
            // inTargetSection stays true after a break at the next header, which the insert branch
            // below depends on.
            bool inTargetSection = false;
            bool keyUpdated = false;
            // Row of the [General] header, used as the insertion point when the key is absent.
            int generalSectionIndex = -1;

            const string targetSection = "General";
            const string targetKey = "Language";

            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i].Trim();

                // 检测节（Section）
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // The header match ignores case, so [general] also counts as the target
                    // section.
                    if (line.Equals($"[{targetSection}]", StringComparison.OrdinalIgnoreCase))
                    {
                        inTargetSection = true;
                        generalSectionIndex = i;
                    }
                    else if (inTargetSection)
                    {
                        // 离开目标节，停止搜索（避免在后续节中误改）
                        break;
                    }
                    // Header lines are never treated as key lines.
                    continue;
                }

                // 在目标节中，查找并替换键
                if (inTargetSection)
                {
                    // With no '=' in the line, parts[0] is the whole line, so a bare "Language"
                    // line also matches and is replaced. Unlike GetLanguageFromIni, this loop does
                    // not skip ';' or '#' lines, but "; Language=x" still fails because its key
                    // part is "; Language".
                    var parts = line.Split('=', 2);
                    if (parts.Length > 0 && parts[0].Trim().Equals(targetKey, StringComparison.OrdinalIgnoreCase))
                    {
                        // The line is rewritten without its original indentation or spacing.
                        lines[i] = $"{targetKey}={langCode}";
                        keyUpdated = true;
                        break; // 找到并更新后即可退出循环
                    }
                }
            }

            // Example: lines ["[General]", "Theme=Dark", "[Other]"]; the loop stops at "[Other]"
            // with inTargetSection true, so "Language=en-US" is inserted at index 1, directly
            // below the header.
            if (!keyUpdated)
            {
                // 如果未找到 [General] 节或 Language 键，则进行追加或插入
                if (inTargetSection)
                {
                    // 在 [General] 节的标题行之后插入 Language 键
                    lines.Insert(generalSectionIndex + 1, $"{targetKey}={langCode}");
                }
                else
                {
                    // 如果没有 [General] 节，则在文件末尾创建它
                    // 确保文件末尾有换行符
                    if (lines.Count > 0 && !string.IsNullOrWhiteSpace(lines.Last()))
                    {
                        // A blank separator line is added only when the file's last line has
                        // content.
                        lines.Add("");
                    }
                    lines.Add($"[{targetSection}]");
                    lines.Add($"{targetKey}={langCode}");
                }
            }

            // 将修改后的内容写回文件
            File.WriteAllLines(iniPath, lines, encoding);
        }

        /// <summary>
        /// Scans Settings.ini line by line and returns the first Language value inside a [General]
        /// section, trimmed, otherwise AppConf.Lang.
        /// </summary>
        public static string GetLanguageFromIni()
        {
            string iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.ini");
            if (!File.Exists(iniPath))
            {
                return AppConf.Lang;
            }

            const string targetSection = "General";
            const string targetKey = "Language";
            bool inTargetSection = false;

            // File.ReadLines streams the file, so the scan stops reading once a match returns.
            foreach (var line in File.ReadLines(iniPath))
            {
                var trimmedLine = line.Trim();

                // 跳过空行和注释
                if (string.IsNullOrWhiteSpace(trimmedLine) || trimmedLine.StartsWith(";") || trimmedLine.StartsWith("#"))
                    continue;

                // 检测区段开始
                if (trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
                {
                    // Every header resets the flag, so only keys under a [General] header are
                    // considered, including a second [General] later in the file.
                    inTargetSection = trimmedLine.Equals($"[{targetSection}]", StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                if (inTargetSection)
                {
                    var parts = trimmedLine.Split('=', 2); // 最多分割成2部分，以防值里包含'='
                    // A line without '=' is ignored here.
                    if (parts.Length == 2)
                    {
                        var key = parts[0].Trim();
                        var value = parts[1].Trim();

                        if (key.Equals(targetKey, StringComparison.OrdinalIgnoreCase))
                        {
                            // An empty value, as in "Language=", is returned as an empty string
                            // rather than the default.
                            return value;
                        }
                    }
                }
            }

            // 找不到则返回默认语言
            return AppConf.Lang;
        }
    }
}
