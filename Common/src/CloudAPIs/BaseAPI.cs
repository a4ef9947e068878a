/*
 * Base class for calling remote JSON endpoints over HTTP with RestSharp and getting the parsed
 * response back as a JObject. Each PostJson or GetJson call builds a fresh client with a 15-second
 * timeout, an optional proxy from the "proxy" config and a user agent built from environment
 * variables, then lets the caller's delegate fill in the request. The attempt loop retries only
 * transport failures, up to repeatTimes attempts in all, while a non-OK status ends the call at
 * once with FenrinixApiServerException. Every attempt writes its own debug log block. Subclasses
 * supply GetCustomRootPath, which GetRootPath uses to pick a base URL from the "urls" config or
 * fall back to a default.
 */
using Common.Abstractions;
using Common.Configurations;
using Common.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Serializers;
using RestSharp.Serializers.Json;
using System;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Common.CloudAPIs
{
    public abstract class BaseAPI
    {
        /// <summary>
        /// Receives one debug log block per HTTP attempt, tagged with the concrete subclass name.
        /// </summary>
        protected readonly ISimpleLogger logHelper;
        /// <summary>
        /// Source of both the "proxy" config read on every call and the "urls" config read by
        /// GetRootPath.
        /// </summary>
        protected readonly ConfigHelper configHelper;

        /// <summary>
        /// Per-attempt timeout in milliseconds, so a call with retries can take several times this
        /// long in all.
        /// </summary>
        internal const int TIMEOUT = 15000;

        /// <summary>
        /// Pause before retrying a failure that was not a timeout; a timed-out attempt has already
        /// waited TIMEOUT, so it retries at once.
        /// </summary>
        private const int NOT_TIME_OUT_REPEAT_INTERVAL_MS = 3000;

        /// <summary>
        /// May return null or empty, in which case GetRootPath uses the caller's default.
        /// </summary>
        protected abstract string GetCustomRootPath(UrlsConfig config);

        /// <summary>
        /// Both dependencies are required; a null fails here rather than on the first request.
        /// </summary>
        protected BaseAPI(ISimpleLogger logHelper, ConfigHelper configHelper)
        {
            this.logHelper = logHelper ?? throw new ArgumentNullException(nameof(logHelper));
            this.configHelper = configHelper ?? throw new ArgumentNullException(nameof(configHelper));
        }

        protected async Task<JObject> PostJson(string url, Action<RestRequest> config, uint repeatTimes = 0u)
        {
            var _url = new Uri(url);
            // The proxy is looked up again on every call, so a change to the "proxy" config takes
            // effect on the next request.
            var options = new RestClientOptions(_url)
            {
                ThrowOnAnyError = false,
                Timeout = TimeSpan.FromMilliseconds(TIMEOUT),
                Proxy = await GetProxy(),
                UserAgent = "LANRABEX/" + GlobalConstant.GetEnvironmentVariable("CURRENT_LANRABEX_VERSION", "") + " " + GlobalConstant.GetEnvironmentVariable("CURRENT_LANRABEX_APPTAG", "")
            };
            // Only the POST client gets the case-insensitive System.Text.Json settings, which
            // apply to bodies RestSharp serializes, such as one the config delegate adds; the
            // response itself is parsed with Newtonsoft below.
            var client = new RestClient(options, configureSerialization: ConfigureJson);
            var request = new RestRequest();
            // The delegate runs once, and the same request object is sent again on every attempt.
            config?.Invoke(request);
            uint times = 0;
            while (true)
            {
                // times counts attempts from 1 and is compared with repeatTimes in the catch
                // block.
                times++;
                var response = await client.ExecutePostAsync(request);
                var sb = new StringBuilder();
                sb.AppendLine();
                sb.AppendLine("===============CertAPIHelper===============");
                sb.AppendFormat("URL:{0}", _url.PathAndQuery);
                sb.AppendLine();
                foreach (var p in request.Parameters)
                {
                    // Request bodies are logged as "***", so their contents never reach the log;
                    // every other parameter is written with its value.
                    sb.AppendFormat("{0}:{1}", p.Name, p.Type == ParameterType.RequestBody ? (object)"***" : p.Value);
                    sb.AppendLine();
                }
                sb.AppendFormat("StatusCode:{0}", (int)response.StatusCode);
                sb.AppendLine();
                try
                {
                    // A zero status together with an exception means no HTTP response arrived at
                    // all, so this is the only path the catch below can retry.
                    if (response.ErrorException != null && response.StatusCode == 0)
                    {
                        sb.AppendLine("Respone Error");
                        sb.AppendLine(response.ErrorException.Message ?? "");
                        sb.AppendLine(response.ErrorException.StackTrace ?? "");
                        throw response.ErrorException;
                    }
                    else if (response.StatusCode != HttpStatusCode.OK)
                    {
                        sb.AppendLine("Respone result is not OK");
                        sb.AppendLine($"{response.StatusCode}");
                        sb.AppendLine(response.Content);
                        // Any status other than 200, including other 2xx codes, is treated as
                        // failure and passes straight out of the loop without a retry, carrying
                        // the raw body.
                        throw new FenrinixApiServerException($"[{(int)response.StatusCode}]Call [{_url.PathAndQuery}] failed!", response.Content);

                    }
                    else if (response.ContentLength == 0)
                    {
                        // A body reported as zero length gives the caller null rather than an
                        // empty object, so callers must handle null.
                        return null;
                    }
                    else
                    {
                        var result = JsonConvert.DeserializeObject<JObject>(response.Content);

                        // status and info are read only for the log line; the caller gets the
                        // whole object and must check them itself. If neither "status" nor "code"
                        // exists, the log shows -1.
                        int status = -1;
                        string info = string.Empty;
                        if (result.TryGetValue("status", out var _s))
                        {
                            status = _s.Value<int>();
                        }
                        else
                        {
                            if (result.TryGetValue("code", out _s))
                            {
                                status = _s.Value<int>();
                            }
                        }
                        if (result.TryGetValue("info", out var _info))
                        {
                            info = _info.Value<string>();
                        }
                        sb.AppendFormat("RESPONSE:{0}", $"[{status}]{info}");
                        sb.AppendLine();
                        return result;
                    }
                }
                // RestSharp hands a failed connection or a timeout back as the response's
                // ErrorException, thrown above; only that is tried again.
                catch (Exception wex) when (wex == response.ErrorException)
                {
                    // Example with repeatTimes 3: attempts 1 and 2 fail and loop again, while
                    // attempt 3 fails with 3 < 3 false and rethrows, so there are three calls in
                    // all. repeatTimes 0 or 1 both give a single attempt.
                    if (repeatTimes > 0)
                    {
                        sb.AppendLine($"call times {times}/{repeatTimes}");
                        if (times < repeatTimes)
                        {
                            if (response.ResponseStatus != ResponseStatus.TimedOut)
                            {
                                await Task.Delay(NOT_TIME_OUT_REPEAT_INTERVAL_MS).ConfigureAwait(false);
                            }
                            // The finally block still runs on continue, so the failed attempt's
                            // log block is written before the next attempt builds its own.
                            continue;
                        }
                    }
                    // Rethrows the original RestSharp exception, keeping its stack trace.
                    throw;
                }
                finally
                {
                    sb.Append("========================================");
                    logHelper.Debug(sb.ToString(), GetType().Name);
                }
            }

        }

        /// <summary>
        /// Same attempt, retry and logging flow as PostJson, but for GET. Its client uses
        /// RestSharp's default serializer, and it logs only the URL path without the query string.
        /// </summary>
        protected async Task<JObject> GetJson(string url, Action<RestRequest> config, uint repeatTimes = 0u)
        {
            var _url = new Uri(url);
            var options = new RestClientOptions(_url)
            {
                ThrowOnAnyError = false,
                Timeout = TimeSpan.FromMilliseconds(TIMEOUT),
                Proxy = await GetProxy(),
                UserAgent = "LANRABEX/" + GlobalConstant.GetEnvironmentVariable("CURRENT_LANRABEX_VERSION", "") + " " + GlobalConstant.GetEnvironmentVariable("CURRENT_LANRABEX_APPTAG", "")
            };
            var client = new RestClient(options);
            var request = new RestRequest();
            config?.Invoke(request);
            uint times = 0;
            while (true)
            {
                times++;
                var response = await client.ExecuteGetAsync(request);
                var sb = new StringBuilder();
                sb.AppendLine();
                sb.AppendLine("===============CertAPIHelper===============");
                sb.AppendFormat("URL:{0}", _url.AbsolutePath);
                sb.AppendLine();
                foreach (var p in request.Parameters)
                {
                    // Unlike PostJson, every parameter value is written to the log unmasked.
                    sb.AppendFormat("{0}:{1}", p.Name, p.Value);
                    sb.AppendLine();
                }
                sb.AppendFormat("StatusCode:{0}", (int)response.StatusCode);
                sb.AppendLine();
                try
                {
                    if (response.ErrorException != null && response.StatusCode == 0)
                    {
                        sb.AppendLine("Respone Error");
                        sb.AppendLine(response.ErrorException.Message ?? "");
                        sb.AppendLine(response.ErrorException.StackTrace ?? "");
                        throw response.ErrorException;
                    }
                    else if (response.StatusCode != HttpStatusCode.OK)
                    {
                        sb.AppendLine("Respone result is not OK");
                        sb.AppendLine($"{response.StatusCode}");
                        sb.AppendLine(response.Content);
                        // As in PostJson, any non-200 status is thrown without a retry.
                        throw new FenrinixApiServerException($"[{(int)response.StatusCode}]Get [{_url.PathAndQuery}] failed!", response.Content);

                    }
                    else if (response.ContentLength == 0)
                    {
                        return null;
                    }
                    else
                    {
                        var result = JsonConvert.DeserializeObject<JObject>(response.Content);
                        int status = -1;
                        string info = string.Empty;
                        if (result.TryGetValue("status", out var _s))
                        {
                            status = _s.Value<int>();
                        }
                        else
                        {
                            if (result.TryGetValue("code", out _s))
                            {
                                status = _s.Value<int>();
                            }
                        }
                        if (result.TryGetValue("info", out var _info))
                        {
                            info = _info.Value<string>();
                        }
                        sb.AppendFormat("RESPONSE:{0}", $"[{status}]{info}");
                        sb.AppendLine();
                        return result;
                    }
                }
                // RestSharp hands a failed connection or a timeout back as the response's
                // ErrorException, thrown above; only that is tried again.
                catch (Exception wex) when (wex == response.ErrorException)
                {
                    if (repeatTimes > 0)
                    {
                        sb.AppendLine($"call times {times}/{repeatTimes}");
                        if (times < repeatTimes)
                        {
                            if (response.ResponseStatus != ResponseStatus.TimedOut)
                            {
                                await Task.Delay(NOT_TIME_OUT_REPEAT_INTERVAL_MS).ConfigureAwait(false);
                            }
                            continue;
                        }
                    }
                    throw;
                }
                finally
                {
                    sb.Append("========================================");
                    logHelper.Debug(sb.ToString(), GetType().Name);
                }
            }
        }

        /// <summary>
        /// Reads the "urls" config on every call. The default is returned when that config is
        /// missing or when the subclass gives no path for it.
        /// </summary>
        protected async Task<string> GetRootPath(string @default)
        {
            var config = await configHelper.GetJsonFileConfigAsync<UrlsConfig>("urls");
            if (config != null)
            {
                var rootPath = GetCustomRootPath(config);
                return string.IsNullOrEmpty(rootPath) ? @default : rootPath;
            }
            return @default;
        }

        /// <summary>
        /// Virtual so that a subclass can supply its own proxy. Returning null leaves the client's
        /// proxy unset.
        /// </summary>
        protected virtual async Task<IWebProxy> GetProxy()
        {
            var c = await configHelper.GetJsonFileConfigAsync<ProxyConfig>("proxy");
            // A missing config counts as disabled through the null-conditional check, so with no
            // proxy file requests go out without a proxy.
            if(c?.ProxyEnable == true)
            {
                // c.Http is taken as the proxy address string, and WebProxy throws if it is not a
                // valid URI.
                return new WebProxy(c.Http);
            }
            return null;
        }

        /// <summary>
        /// Used only by PostJson's client; lets JSON property names match regardless of case when
        /// RestSharp itself serializes or deserializes.
        /// </summary>
        private void ConfigureJson(SerializerConfig s) => s.UseSystemTextJson(new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        });
    }
}
