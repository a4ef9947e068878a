/*
 * Wraps a set of cloud HTTP endpoints for devices, device templates, projects and transmission
 * groups as async methods on top of BaseAPI's PostJson. Each method awaits GetRootPath to build
 * its endpoint address and posts a JSON body that repeats the caller's token; every method except
 * GetDevGroupsAsync also sends token, u-source and traceId headers. The traceId is the Base64 form
 * of the uid's decimal text. A response with status 0 has its data member converted to the
 * method's result type, while any other status raises FenrinixApiException with the response's
 * info text. Three wrappers (GetAllDevsAsync, GetAllProjectsAndGroupsAsync, GetAllDeviceTempl)
 * repeat a paged call, using the reported total as the page size, until one page holds everything.
 */
using Common.Abstractions;
using Common.Configurations;
using Common.Exceptions;
using Common.Models.APIResult;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace Common.CloudAPIs
{
    /// <summary>
    /// Keeps no state of its own beyond what BaseAPI holds, so one instance can serve calls for
    /// different uid and token pairs.
    /// </summary>
    public class CloudAPI : BaseAPI
    {
        /// <summary>
        /// Built-in root address handed to GetRootPath on every call and registered with the logger
        /// as sensitive in the constructor.
        /// </summary>
        const string ROOT_PATH = "https://api-cloud.example";
        public CloudAPI(ISimpleLogger logHelper, ConfigHelper configHelper) : base(logHelper, configHelper)
        {
            // Runs once per instance, before any request can be made through it.
            logHelper.AddSensitive(ROOT_PATH);
        }
        /// <summary>
        /// Supplies the CloudAPI entry of the URL configuration to the base class as this API's
        /// custom root.
        /// </summary>
        protected override string GetCustomRootPath(UrlsConfig config)
        {
            return config.CloudAPI;
        }
        /// <summary>
        /// Fetches every device in one result by starting from offset 0 with a page size of 1000.
        /// If the reported Total is larger, the call is repeated with Total as the page size. For
        /// example, a Total of 2500 takes two requests, of size 1000 and then 2500, and the loop
        /// stops when Total is no larger than the page size just requested.
        /// </summary>
        public async Task<GetDevsResult> GetAllDevsAsync(long uid, string token, string seek="")
        {
            var pageSize = 1000L;
            while (true)
            {
                var devs = await GetDevsAsync(uid, token, 0, pageSize, seek);
                if (devs.Total <= pageSize)
                {
                    return devs;
                }
                else
                {
                    // Growing the page to the reported total makes the next request cover
                    // everything unless the total grows again in between, in which case the loop
                    // keeps going.
                    pageSize = devs.Total;
                }
            }
        }
        /// <summary>
        /// Returns one page of devices, where offset and size map to page.from and page.size, with
        /// seek passed through as a filter string and qrCode and desireRate fixed at 1.
        /// </summary>
        public async Task<GetDevsResult> GetDevsAsync(long uid, string token, long offset, long size, string seek = "")
        {
            // The uid is turned into its decimal text and then into bytes; for uid 123 this gives
            // the bytes of "123", which Base64 encodes as "MTIz".
            var byte2 = Encoding.Default.GetBytes(uid.ToString());
            var Bsse64uid = Convert.ToBase64String(byte2);
            // GetRootPath is awaited inside the interpolation, so the address is resolved fresh on
            // every call before the post.
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/dev/getDevs", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                request.AddJsonBody(new
                {
                    seek = seek,
                    token = token,
                    qrCode = 1,
                    desireRate = 1,
                    page = new
                    {
                        from = offset,
                        size = size
                    }
                });
            });
            // A null response becomes an empty result object rather than an exception, so
            // GetAllDevsAsync receives an empty page in that case.
            if (jToken == null)
            {
                return new GetDevsResult();
            }
            // Status 0 is the only success code checked; any other value falls through to the
            // throw below.
            if (jToken["status"]!.Value<int>() == 0)
            {
                return jToken["data"]!.ToObject<GetDevsResult>();
            }
            // The exception message is the info text, or an empty string when info is JSON null.
            throw new FenrinixApiException(jToken["info"]!.Value<string>()??"");
        }
        /// <summary>
        /// Returns the device serial numbers tied to the token as a list of strings, or an empty
        /// list when no response arrives.
        /// </summary>
        public async Task<List<string>> GetDeviceSnListAsync(long uid, string token)
        {
            var reuslt = new List<string>();
            var byte2 = Encoding.Default.GetBytes(uid.ToString());
            var Bsse64uid = Convert.ToBase64String(byte2);
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/V6/device/getDeviceSnList", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                request.AddJsonBody(new
                {
                    token = token
                });
            });
            if (jToken == null)
            {
                return reuslt;
            }
            if (jToken["status"]!.Value<int>() == 0)
            {
                // On success the data array replaces the empty list; a JSON null data value yields
                // null instead of an empty list.
                reuslt = jToken["data"]!.ToObject<List<string>>();
                return reuslt;
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>() ?? "");
        }
        /// <summary>
        /// Sends the given device ids and returns the subset the response lists under
        /// onlneDeviceNos, read from the GetDeviceNosForOnline model.
        /// </summary>
        public async Task<List<string>> GetDeviceNosForOnline(long uid, string token,List<string> deviceIds)
        {
            var byte2 = Encoding.Default.GetBytes(uid.ToString());
            var Bsse64uid = Convert.ToBase64String(byte2);
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/V6/device/getDeviceNosForOnline", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                request.AddJsonBody(new
                {
                    deviceIds = deviceIds
                });
            });
            // Unlike GetDeviceSnListAsync, a missing response gives null here, so callers must
            // check for null rather than for an empty list.
            if (jToken == null)
            {
                return null;
            }
            if (jToken["status"]!.Value<int>() == 0)
            {
                return jToken["data"].ToObject<GetDeviceNosForOnline>().onlneDeviceNos;
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>() ?? "");
        }
        /// <summary>
        /// Returns the full device list in one call with no paging loop; projectId and seek narrow
        /// the query when given.
        /// </summary>
        public async Task<GetAllDeviceList> GetAllDeviceListAsync(long uid, string token, bool getTrans, long? projectId = null, string seek = "")
        {
            var byte2 = Encoding.Default.GetBytes(uid.ToString());
            var Bsse64uid = Convert.ToBase64String(byte2);
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/dev/getAllDeviceList", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                // bindTransDevQrcodeFlag carries 1 only when getTrans is true and is null
                // otherwise, which lets the serializer treat the two cases differently.
                request.AddJsonBody(new
                {
                    token = token,
                    bindTransDevQrcodeFlag = getTrans ? (int?)1 : null,
                    projectId = projectId,
                    seek = seek
                });
            });
            // A null response becomes an empty GetAllDeviceList.
            if (jToken == null)
            {
                return new GetAllDeviceList();
            }
            if (jToken["status"]!.Value<int>() == 0)
            {
                return jToken["data"]!.ToObject<GetAllDeviceList>();
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>()??"");
        }
        /// <summary>
        /// Returns the virtual devices as an array, using an empty array both when there is no
        /// response and when data is absent.
        /// </summary>
        public async Task<GetVirtualDeviceListData[]> GetVirtualDeviceListAsync(long uid, string token)
        {
            var byte2 = Encoding.Default.GetBytes(uid.ToString());
            var Bsse64uid = Convert.ToBase64String(byte2);
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/dev/getVirtualDeviceList", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                request.AddJsonBody(new
                {
                    token = token
                });
            });
            if (jToken == null)
            {
                return Array.Empty<GetVirtualDeviceListData>();
            }
            if (jToken["status"]!.Value<int>() == 0)
            {
                // A missing data key is mapped to an empty array so callers can iterate without a
                // null check.
                return jToken["data"] == null ? Array.Empty<GetVirtualDeviceListData>() : jToken["data"]!.ToObject<GetVirtualDeviceListData[]>();
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>() ?? "");
        }
        /// <summary>
        /// Queries one page of projects by page number, not by offset. While seek is non-empty,
        /// queryGroupListStatus is replaced by 0; for example, seek "abc" with status 1 still sends
        /// 0.
        /// </summary>
        public async Task<GetAllProjectsResult> GetProjectsAsync(long uid, string token, long pageNo, long pageSize, long queryGroupListStatus, long? id, string seek)
        {
            var byte2 = Encoding.Default.GetBytes(uid.ToString());
            var Bsse64uid = Convert.ToBase64String(byte2);
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/projectInfo/queryProjectList", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                request.AddJsonBody(new
                {
                    pageNo = pageNo,
                    pageSize = pageSize,
                    queryGroupListStatus = string.IsNullOrEmpty(seek) ? queryGroupListStatus : 0,
                    token = token,
                    id = id,
                    seek = seek,
                });
            });
            // No null-response fallback here; the status is read straight from the response.
            if (jToken!["status"]!.Value<int>() == 0)
            {
                return jToken["data"]!.ToObject<GetAllProjectsResult>()!;
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>() ?? "");
        }
        /// <summary>
        /// Pages through projects the same way GetAllDevsAsync pages through devices, but starts at
        /// page number 1 instead of offset 0.
        /// </summary>
        public async Task<GetAllProjectsResult> GetAllProjectsAndGroupsAsync(long uid, string token, int queryGroupListStatus = 0, long? id = null, string seek = "")
        {
            var pageSize = 1000L;
            while (true)
            {
                // The page number stays at 1 on every pass, so a larger pageSize alone is what
                // widens the result.
                var devs = await GetProjectsAsync(uid, token, 1, pageSize,  queryGroupListStatus, id, seek);
                if (devs.Total <= pageSize)
                {
                    return devs;
                }
                else
                {
                    pageSize = devs.Total;
                }
            }
        }
        /// <summary>
        /// Takes no uid, so it sends only the Content-Type and token headers with no u-source or
        /// traceId, and it fixes qrCode at 0.
        /// </summary>
        public async Task<GetDevGroupsResult> GetDevGroupsAsync(string token, long projectId)
        {
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/dev/getDevGroups", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("token", token);
                request.AddJsonBody(new
                {
                    token = token,
                    projectId = projectId,
                    qrCode = 0,
                });
            });
            if (jToken!["status"]!.Value<int>() == 0)
            {
                return jToken["data"]!.ToObject<GetDevGroupsResult>()!;
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>() ?? "");
        }
        /// <summary>
        /// Returns one page of device templates for a project, selected by page number and page
        /// size.
        /// </summary>
        public async Task<GetDeviceTemplResult> GetDeviceTempl(long uid, string token, long projectId, long pageNo, long pageSize)
        {
            var byte2 = Encoding.Default.GetBytes(uid.ToString());
            var Bsse64uid = Convert.ToBase64String(byte2);
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/dev/template/getDeviceTemplates", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                request.AddJsonBody(new
                {
                    pageNo = pageNo,
                    pageSize = pageSize,
                    token = token,
                    projectId = projectId
                });
            });
            if (jToken!["status"]!.Value<int>() == 0)
            {
                return jToken["data"]!.ToObject<GetDeviceTemplResult>()!;
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>() ?? "");
        }
        /// <summary>
        /// Loads all templates for a project by repeating the page 1 request with the reported
        /// Total as page size until Total fits, starting from 1000.
        /// </summary>
        public async Task<GetDeviceTemplResult> GetAllDeviceTempl(long uid, string token, long projectId)
        {
            var pageSize = 1000L;
            while (true)
            {
                var templs = await GetDeviceTempl(uid, token, projectId, 1, pageSize);
                if (templs.Total <= pageSize)
                {
                    return templs;
                }
                else
                {
                    pageSize = templs.Total;
                }
            }
        }
        /// <summary>
        /// Creates a device under a project, with an optional template. The result is true on
        /// status 0, and every other outcome throws, so false is never returned.
        /// </summary>
        public async Task<bool> AddDevice(long uid, string token, long projectId, long? templateId, string mac, string sn, string name)
        {
            var byte2 = Encoding.Default.GetBytes(uid.ToString());
            var Bsse64uid = Convert.ToBase64String(byte2);
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/dev/addDevice", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                // The remark joins mac and sn; for example, mac "AA01" and sn "S9" give
                // "deviceId:AA01,sn:S9". The coordinates are sent as explicit nulls, and the model
                // and status fields are fixed values.
                request.AddJsonBody(new
                {
                    token = token,
                    Device = new
                    {
                        projectId = projectId,
                        templateId = templateId,
                        model = "10",
                        name = name,
                        status = 2,
                        latitude = (string?)null,
                        longitude = (string?)null,
                        defenceStatus = 1,
                        pollingStatus = 0,
                        remark = $"deviceId:{mac},sn:{sn}"
                    },
                });
            });
            // Status is read twice in this chain, once for success and once for code 2016, which
            // carries extra data worth reporting.
            if (jToken!["status"]!.Value<int>() == 0)
            {
                return true;
            }
            else if (jToken!["status"]!.Value<int>() == 2016)
            {
                // For status 2016 the data member is read as GetAddDeviceResult so that its
                // AddAccount value can be put into the error message next to the info text.
                var data = jToken["data"]!.ToObject<GetAddDeviceResult>()!;
                throw new FenrinixApiException($"{jToken["info"]} in {data.AddAccount}");
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>() ?? "");
        }
        /// <summary>
        /// Returns one page of transmission groups matching searchParam, with direct fixed at 1.
        /// </summary>
        public async Task<GetTransGroupListResult> GetTransGroupList(long uid, string token, long pageNo, long pageSize, string searchParam = "")
        {
            var byte2 = Encoding.Default.GetBytes(uid.ToString());
            var Bsse64uid = Convert.ToBase64String(byte2);
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/vn/transGroup/getTransGroupList", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                request.AddJsonBody(new
                {
                    searchParam = searchParam,
                    direct = 1,
                    token = token,
                    pageNo = pageNo,
                    pageSize = pageSize,
                });
            });
            // A null response becomes an empty GetTransGroupListResult.
            if (jToken == null)
            {
                return new GetTransGroupListResult();
            }
            if (jToken!["status"]!.Value<int>() == 0)
            {
                return jToken["data"]!.ToObject<GetTransGroupListResult>()!;
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>() ?? "");
        }
        /// <summary>
        /// Fetches one page of a single transmission group chosen by the groupIp value, which is
        /// sent under that same key.
        /// </summary>
        public async Task<GetTransGroupResult> GetTransGroup(long uid, string token, long groupIp, long pageNo, long pageSize)
        {
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/vn/transGroup/getTransGroup", (request) =>
            {
                // Here the traceId is built inside the request callback, so it is computed when
                // PostJson builds the request, but its value matches the other methods for the
                // same uid.
                var byte2 = Encoding.Default.GetBytes(uid.ToString());
                var Bsse64uid = Convert.ToBase64String(byte2);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                request.AddJsonBody(new
                {
                    groupIp = groupIp,
                    pageNo = pageNo,
                    pageSize = pageSize,
                    token = token,
                });
            });
            if (jToken == null)
            {
                return new GetTransGroupResult();
            }
            if (jToken!["status"]!.Value<int>() == 0)
            {
                return jToken["data"]!.ToObject<GetTransGroupResult>()!;
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>() ?? "");
        }
        /// <summary>
        /// Creates a transmission group from device numbers under orgId and returns the data value
        /// read as a long.
        /// </summary>
        public async Task<long> AddTransGroup(long uid, string token, string name, long orgId, string[] deviceIds)
        {
            var byte2 = Encoding.Default.GetBytes(uid.ToString());
            var Bsse64uid = Convert.ToBase64String(byte2);
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/vn/transGroup/addTransGroup", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                // The device ids go out as devNos, with terminalNos always sent as an empty array
                // and holdRoom fixed at 1.
                request.AddJsonBody(new
                {
                    token = token,
                    devNos = deviceIds,
                    terminalNos = Array.Empty<string>(),
                    orgId = orgId,
                    groupName = name,
                    holdRoom = 1,
                });
            });
            if (jToken!["status"]!.Value<int>() == 0)
            {
                // Data is expected to be a plain number here, not an object; any other shape fails
                // in the conversion.
                return jToken["data"]!.Value<long>();
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>() ?? "");
        }
        /// <summary>
        /// Looks up a device's template protocol type and returns it as an int.
        /// </summary>
        public async Task<int> GetDeviceTemplateProtocolType(long uid, string token, string deviceId)
        {
            var byte2 = Encoding.Default.GetBytes(uid.ToString());
            var Bsse64uid = Convert.ToBase64String(byte2);
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/vn/device/getDeviceTemplateProtocolType", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                request.AddJsonBody(new
                {
                    token = token,
                    deviceId = deviceId
                });
            });
            if (jToken!["status"]!.Value<int>() == 0)
            {
                // Reads the nested data.type value, so a response without type in data cannot
                // produce a result.
                return jToken["data"]!["type"]!.Value<int>();
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>() ?? "");
        }
        /// <summary>
        /// Returns one device's details, or null when no response arrives.
        /// </summary>
        public async Task<GetDeviceResult> GetDevice(long uid, string token, string deviceId)
        {
            var byte2 = Encoding.Default.GetBytes(uid.ToString());
            var Bsse64uid = Convert.ToBase64String(byte2);
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/dev/getDevice", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                request.AddJsonBody(new
                {
                    token = token,
                    deviceId = deviceId
                });
            });
            if (jToken == null)
            {
                return null;
            }
            if (jToken!["status"]!.Value<int>() == 0)
            {
                return jToken["data"]!.ToObject<GetDeviceResult>()!;
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>() ?? "");
        }
        /// <summary>
        /// Sets a device's polling status. Despite the Get prefix it changes state, and it returns
        /// true on status 0 and throws otherwise.
        /// </summary>
        public async Task<bool> GetEditDevicePollingStatusAsync(long uid, string token, string deviceNo,int pollingStatus)
        {
            var byte2 = Encoding.Default.GetBytes(uid.ToString());
            var Bsse64uid = Convert.ToBase64String(byte2);
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/dev/editDevicePollingStatus", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                request.AddJsonBody(new
                {
                    token = token,
                    deviceNo = deviceNo,
                    pollingStatus = pollingStatus
                });
            });
            if (jToken!["status"]!.Value<int>() == 0)
            {
                return true;
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>() ?? "");
        }
        /// <summary>
        /// Reads a device's polling status, giving null when no response arrives and throwing on
        /// any non-zero status.
        /// </summary>
        public async Task<GetDevicePollingStatusResult> GetDevicePollingStatusAsync(long uid, string token, string deviceNo)
        {
            var byte2 = Encoding.Default.GetBytes(uid.ToString());
            var Bsse64uid = Convert.ToBase64String(byte2);
            var jToken = await PostJson($"{await GetRootPath(ROOT_PATH)}/fenrinixCloud/dev/getDevicePollingStatus", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("token", token);
                request.AddHeader("traceId", Bsse64uid);
                request.AddJsonBody(new
                {
                    token = token,
                    deviceNo = deviceNo,
                });
            });

            if (jToken == null)
            {
                return null;
            }
            if (jToken!["status"]!.Value<int>() == 0)
            {
                return jToken["data"]!.ToObject<GetDevicePollingStatusResult>()!;
            }
            throw new FenrinixApiException(jToken["info"]!.Value<string>() ?? "");
        }
    }
}
