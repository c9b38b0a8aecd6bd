/*
 * Exposes tab, account, download-task, watch-list, folder and settings operations to a COM caller,
 * wrapping each result in a JSON string with a code, a message and often data. Most methods
 * forward one call to a static service or to DownloadTaskService.Instance and report 200.
 * Exceptions from those calls are not caught, except in the folder methods, which turn them into
 * code 500. Four delegate fields let it read and open tabs in the host window and must be set
 * before the tab methods run. Callers without authorization or with MemberType 0 face two quotas,
 * a daily download count and a per-site count of open account tabs, both read from decrypted
 * AppConf values.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OctoIsBusyApp.Core;
using OctoIsBusyApp.Entity;
using OctoIsBusyApp.Service;
using OctoIsBusyApp.Util;
using OctoIsBusyApp.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace OctoIsBusyApp.Script
{
    [ComVisible(true)]
    public class HostCaller
    {
        /// <summary>
        /// Opens a tab for a URL and an account; OpenAccountTab and OpenTab both pass the current
        /// tab's Uid as the third argument.
        /// </summary>
        public DelegateHelper.AddNewTabDelegate AddNewTab;
        public DelegateHelper.GetTabItemDelegate GetTabItem;
        public DelegateHelper.GetTabWebAccountDelegate GetTabWebAccount;
        /// <summary>
        /// Supplies the accounts of the open tabs; only OpenAccountTab uses it, to count accounts
        /// per root domain.
        /// </summary>
        public DelegateHelper.GetOpenTabAccountsDelegate GetOpenTabAccounts;

        /// <summary>
        /// 弹出一个信息，第三方异常时给予提示
        /// </summary>
        /// <param name="message">提示文本信息</param>
        public void ShowMessage(string message)
        {
            // Shows the text in MessageWindow under a fixed title; nothing is returned to the
            // script.
            MessageWindow.Show(message, "提示", false);
        }

        /// <summary>
        /// 取得当前标签页内容
        /// </summary>
        /// <returns></returns>
        public string GetTabAccount()
        {
            // Returns whatever account the delegate yields for the current tab as data, without
            // checking it.
            var webAccount = GetTabWebAccount();

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                data = webAccount,
                message = "Ok"
            });
        }

        /// <summary>
        /// 取得账户列表
        /// </summary>
        /// <returns></returns>
        public string GetWebAccountList()
        {
            var webAccounts = WebAccountService.ListAccount();

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                data = webAccounts,
                message = "Ok"
            });
        }

        /// <summary>
        /// 重命名账户
        /// </summary>
        /// <param name="id">账户ID</param>
        /// <param name="name">名称</param>
        /// <returns></returns>
        public string RenameWebAccount(int id, string name)
        {
            // Code 200 is returned as soon as RenameAccount returns; any exception from the
            // service reaches the caller unwrapped.
            WebAccountService.RenameAccount(id, name);
            
            return JsonConvert.SerializeObject(new
            {
                code = 200,
                message = "Ok"
            });
        }

        /// <summary>
        /// 删除账户
        /// </summary>
        /// <param name="id">账户ID</param>
        /// <returns></returns>
        public string RemoveWebAccount(int id)
        {
            WebAccountService.RemoveAccount(id);
            
            return JsonConvert.SerializeObject(new
            {
                code = 200,
                message = "Ok"
            });
        }

        /// <summary>
        /// 取得下载任务
        /// </summary>
        /// <returns></returns>
        public string GetMediaDownloadTaskList()
        {
            var taskList = MediaDownloadService.ListTasks();

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                data = taskList,
                message = "Ok"
            });
        }

        /// <summary>
        /// 开始下载任务
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string StartMediaDownloadTask(int id)
        {
            // Only queues an existing task by its id; the download itself is carried out by
            // DownloadTaskService.
            DownloadTaskService.Instance.QueueTask(id);

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                message = "Ok"
            });
        }

        /// <summary>
        /// 获取媒体信息
        /// </summary>
        /// <param name="url"></param>
        /// <param name="webAccountId"></param>
        /// <returns></returns>
        public async Task<string> GetMediaInfo(string url, int webAccountId)
        {
            var webAccount = WebAccountService.GetAccount(webAccountId);
            if (webAccount == null)
            {
                // An unknown id falls back to the temporary account, so the media lookup can still
                // run.
                webAccount = WebAccount.GetTempAccount();
            }

            var taskRsp = await DownloadTaskService.Instance.GetMediaInfoAsync(url, webAccount, default);

            // The service response is serialized as it is, without the code/message wrapper that
            // the other methods add.
            return JsonConvert.SerializeObject(taskRsp);
        }

        /// <summary>
        /// 新增下载任务
        /// </summary>
        /// <param name="url"></param>
        /// <param name="webAccountId"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public async Task<string> CreateMediaDownloadTask(string url, int webAccountId, string title)
        {
            // 检查是否超过当日下载量
            var authorize = AuthorizeService.GetAuthorize();
            // The quota applies only when there is no authorization or MemberType is 0, and the
            // AppConf limit is decrypted only in that case. The test is strictly greater than:
            // with a limit of 5, a count of 5 still passes and a count of 6 is rejected with code
            // 201.
            if ((authorize == null || authorize.MemberType == 0) && MediaDownloadService.GetTodayDownloadCount() > int.Parse(AesUtil.AesDecrypt(AppConf.DOWNLOAD_MAX)))
            {
                return JsonConvert.SerializeObject(new
                {
                    code = 201,
                    message = LocUtil.Get("MsgTaskQuotaExceeded")
                });
            }

            // The domain computed by UrlUtil is stored on the task as its Platform.
            string platform = UrlUtil.GetUrlDomain(url);

            // A blank title triggers a media-info lookup. The returned filename is used only when
            // the response code is the string "200"; otherwise title keeps its value.
            if (string.IsNullOrWhiteSpace(title))
            {
                var webAccount = WebAccountService.GetAccount(webAccountId);
                var webMediaRsp = await DownloadTaskService.Instance.GetMediaInfoAsync(url, webAccount, default);
                if (String.Equals("200", (string)webMediaRsp["code"]))
                {
                    title = (string)webMediaRsp["data"]["filename"];
                }
            }

            // The ?? operator replaces only null, so a blank title left by a failed lookup is
            // stored as it is; StartTime is local time stored as text.
            var mediaDownloadTask = new MediaDownloadTask()
            {
                Url = url,
                Title = title ?? "Untitled.mp4",
                WebAccountId = webAccountId,
                Platform = platform,
                State = DownloadTaskState.Pending,
                StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };

            MediaDownloadService.CreateTask(mediaDownloadTask);
            // QueueTask reads the Id after CreateTask, so the task must be stored before it is
            // queued.
            DownloadTaskService.Instance.QueueTask(mediaDownloadTask.Id);

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                message = "Ok"
            });
        }

        /// <summary>
        /// 删除下载任务
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string RemoveMediaDownloadTask(int id)
        {
            // Code 200 is returned as soon as the service returns; exceptions are not caught here.
            MediaDownloadService.RemoveTask(id);

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                message = "Ok"
            });
        }

        /// <summary>
        /// 终止下载任务
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string StopMediaDownloadTask(int id)
        {
            DownloadTaskService.Instance.StopTask(id);

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                message = "Ok"
            });
        }

        /// <summary>
        /// 取得追踪列表
        /// </summary>
        /// <param name="title"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public string GetWebWatchList(string title, string url)
        {
            // Both filters are passed to WebWatchService.List, where a null or empty value means
            // no filter.
            var webWatchList = WebWatchService.List(title, url);

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                data = webWatchList,
                message = "Ok"
            });
        }

        /// <summary>
        /// 删除追踪
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string RemoveWebWatch(int id)
        {
            WebWatchService.Remove(id);

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                message = "Ok"
            });
        }

        public string AllowAutoDownload(string allow)
        {
            // Only the exact string "1" enables auto download; any other value, including null,
            // disables it.
            DownloadTaskService.Instance.AllowAutoDownload("1" == allow);

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                message = "Ok"
            });
        }

        /// <summary>
        /// 带账户打开新标签页
        /// </summary>
        /// <param name="url"></param>
        /// <param name="webAccountId"></param>
        /// <returns></returns>
        public string OpenAccountTab(string url, string webAccountId)
        {
            // 取得账户
            WebAccount webAccount = null;

            // An empty id skips the quota check and opens the tab with the temporary account;
            // int.Parse throws on a non-numeric id.
            if (!string.IsNullOrEmpty(webAccountId))
            {
                webAccount = WebAccountService.GetAccount(int.Parse(webAccountId));

                // 检查是否超过标签限制
                var authorize = AuthorizeService.GetAuthorize();
                // Members skip the tab quota entirely.
                if (authorize == null || authorize.MemberType==0)
                {
                    var openedTabs = GetOpenTabAccounts();
                    var openedTabAccountIds = new List<long>();
                    string rootDomain = UrlUtil.GetRootDomain(url);
                    // Counts distinct positive account ids among open tabs whose Platform has the
                    // same root domain as the URL, compared case-insensitively. Tabs with a blank
                    // Platform are ignored.
                    foreach (WebAccount account in openedTabs)
                    {
                        if (account.Id>0 
                            && !string.IsNullOrWhiteSpace(account.Platform) 
                            && string.Equals(UrlUtil.GetRootDomain(account.Platform), rootDomain, StringComparison.InvariantCultureIgnoreCase)
                            && !openedTabAccountIds.Contains(account.Id))
                        {
                            openedTabAccountIds.Add(account.Id);
                        }
                    }
                    int current = openedTabAccountIds.Count;
                    // Reopening an account already counted is always allowed. Otherwise, with a
                    // limit of 2 and two distinct accounts already open on that root domain,
                    // current is 2 and the request gets code 201.
                    if (!openedTabAccountIds.Contains(webAccount.Id) && current >= int.Parse(AesUtil.AesDecrypt(AppConf.ACCOUNT_MAX)))
                    {
                        return JsonConvert.SerializeObject(new
                        {
                            code = 201,
                            message = LocUtil.Get("MsgTabQuotaExceeded")
                        });
                    }
                }
            }
            else
            {
                webAccount = WebAccount.GetTempAccount();
            }

            // The new tab is opened with the current tab's Uid as the third argument.
            AddNewTab(url, webAccount, GetTabItem().Uid);

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                message = "Ok"
            });
        }

        /// <summary>
        /// 带ID打开新标签页
        /// </summary>
        /// <param name="url"></param>
        /// <param name="webAccountId"></param>
        /// <returns></returns>
        public string OpenTab(string url, string webAccountId)
        {
            // 取得账户
            WebAccount webAccount = null;

            if (!string.IsNullOrEmpty(webAccountId))
            {
                // Works the same way as OpenAccountTab, but without any quota check.
                webAccount = WebAccountService.GetAccount(int.Parse(webAccountId));
            }
            else
            {
                webAccount = WebAccount.GetTempAccount();
            }

            AddNewTab(url, webAccount, GetTabItem().Uid);

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                message = "Ok"
            });
        }

        /// <summary>
        /// 打开文件夹
        /// </summary>
        /// <param name="path">文件夹路径</param>
        /// <returns></returns>
        public string OpenFolder(string path)
        {
            try
            {
                // A blank path is answered with 400 before explorer is started.
                if (string.IsNullOrWhiteSpace(path))
                {
                    return JsonConvert.SerializeObject(new
                    {
                        code = 400,
                        message = LocUtil.Get("MsgPathRequired")
                    });
                }

                // The resolved path is wrapped in quotes so that explorer receives a path with
                // spaces as a single argument. A missing folder throws in ResolveFolder and comes
                // back as code 500.
                System.Diagnostics.Process.Start("explorer.exe", "\"" + ResolveFolder(path) + "\"");

                return JsonConvert.SerializeObject(new
                {
                    code = 200,
                    message = "Ok"
                });
            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new
                {
                    code = 500,
                    message = "Open failed: " + ex.Message
                });
            }
        }

        /// <summary>
        /// 打开存储中的文件夹
        /// </summary>
        /// <param name="path">文件夹相对路径</param>
        /// <returns></returns>
        public string OpenRepositoryFolder(string path)
        {
            try
            {
                string rootFolder = UserSettingService.GetRepositoryRoot();
                // An empty repository setting falls back to the process's current directory.
                string root = Path.GetFullPath(string.IsNullOrEmpty(rootFolder) ? "." : rootFolder);
                string target = root;
                if (!string.IsNullOrWhiteSpace(path))
                {
                    // GetFullPath collapses ".." segments before the prefix test. With root
                    // C:\Repo, "a\b" gives C:\Repo\a\b and passes, while "..\Other" gives C:\Other
                    // and is rejected.
                    target = Path.GetFullPath(Path.Join(root, path));
                    // Appending the separator stops a sibling such as C:\RepoX from matching the
                    // root C:\Repo; both comparisons ignore case.
                    string rootPrefix = Path.EndsInDirectorySeparator(root) ? root : root + Path.DirectorySeparatorChar;
                    if (!string.Equals(target, root, StringComparison.OrdinalIgnoreCase)
                        && !target.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        // Thrown so that control reaches the catch below, and the caller gets code
                        // 500 with the path in the message.
                        throw new UnauthorizedAccessException(path);
                    }
                }

                System.Diagnostics.Process.Start("explorer.exe", "\"" + ResolveFolder(target) + "\"");

                return JsonConvert.SerializeObject(new
                {
                    code = 200,
                    message = "Ok"
                });
            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new
                {
                    code = 500,
                    message = "Open failed: " + ex.Message
                });
            }
        }

        /// <summary>
        /// 取得已存在文件夹的完整路径
        /// </summary>
        /// <param name="path">文件夹路径</param>
        /// <returns></returns>
        private static string ResolveFolder(string path)
        {
            // Relative paths are resolved against the current directory; callers rely on the throw
            // to report a missing folder.
            string fullPath = Path.GetFullPath(path);
            if (!Directory.Exists(fullPath))
            {
                throw new DirectoryNotFoundException(fullPath);
            }
            return fullPath;
        }

        /// <summary>
        /// 弹出选择文件夹对话框
        /// </summary>
        /// <returns></returns>
        public string OpenFolderDialog()
        {
            try
            {
                using (var dialog = new CommonOpenFileDialog())
                {
                    dialog.IsFolderPicker = true;
                    dialog.Title = LocUtil.Get("TextSelectFolder");

                    // Cancel falls through to code 200 with empty data, so callers must test data
                    // rather than code.
                    if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                    {
                        return JsonConvert.SerializeObject(new
                        {
                            code = 200,
                            data = dialog.FileName
                        });
                    }
                }

                return JsonConvert.SerializeObject(new
                {
                    code = 200,
                    data = ""
                });
            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new
                {
                    code = 500,
                    message = "Open failed: " + ex.Message
                });
            }
        }

        /// <summary>
        /// 取得设置内容
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetSetting(string key)
        {
            var userSetting = UserSettingService.GetSetting(key);
            // A missing setting gives empty data rather than an error.
            return JsonConvert.SerializeObject(new
            {
                code = 200,
                data = userSetting == null ? "" : userSetting.Value,
                message = "Ok"
            });
        }

        /// <summary>
        /// 保存设置内容
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public string SaveSetting(string key, string value)
        {
            UserSettingService.SaveSetting(key, value);

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                message = "Ok"
            });
        }

        /// <summary>
        /// 取得导航栏设置
        /// </summary>
        /// <returns></returns>
        public string GetNavSetting()
        {
            // These defaults are used when a file is missing. Each file's text is passed as a
            // string, so categories and websites arrive as JSON text inside the JSON reply and
            // need a second parse.
            var categories = "[]";
            var websites = "[]";

            string categoryPath = System.IO.Path.Combine(AppDataDirectoryService.GetDataDirectory(), "Assets", "category.json");
            if (System.IO.File.Exists(categoryPath))
            {
                categories = System.IO.File.ReadAllText(categoryPath);
            }

            string websitePath = System.IO.Path.Combine(AppDataDirectoryService.GetDataDirectory(), "Assets", "website.json");
            if (System.IO.File.Exists(websitePath))
            {
                websites = System.IO.File.ReadAllText(websitePath);
            }

            var resp = new
            {
                categories,
                websites
            };

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                data = resp,
                message = "Ok"
            });
        }

        /// <summary>
        /// 更新导航栏数据
        /// </summary>
        /// <param name="categories"></param>
        /// <param name="websites"></param>
        /// <returns></returns>
        public string UpdateNavSetting(string categories, string websites)
        {
            string categoryPath = System.IO.Path.Combine(AppDataDirectoryService.GetDataDirectory(), "Assets", "category.json");
            string websitePath = System.IO.Path.Combine(AppDataDirectoryService.GetDataDirectory(), "Assets", "website.json");

            // Each file is overwritten with the raw text, which is not validated. The Assets
            // folder must already exist, and if the second write fails the first one has already
            // happened.
            System.IO.File.WriteAllText(categoryPath, categories);
            System.IO.File.WriteAllText(websitePath, websites);

            return JsonConvert.SerializeObject(new
            {
                code = 200,
                message = "Ok"
            });
        }
    }
}
