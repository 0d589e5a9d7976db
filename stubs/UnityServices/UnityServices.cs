// Stand-in for Unity Gaming Services (Unity.Services.Core, .Core.Environments, .Analytics,
// .RemoteConfig, .Authentication), not available here. No network: initialization and anonymous
// sign-in complete at once, analytics events are kept for reading, and remote config answers from a
// local JSON file (persistentDataPath/remote-config.json). UnityServicesStandIn is the host side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Core
{
    public class InitializationOptions
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal InitializationOptions SetOption(string key, object value)
        {
            values[key] = value;
            return this;
        }
    }

    public static class UnityServices
    {
        public static Task InitializeAsync() => InitializeAsync(new InitializationOptions());

        /// <summary>Completes at once; the environment name of the options is kept.</summary>
        public static Task InitializeAsync(InitializationOptions options)
        {
            UnityServicesStandIn.HookReset();
            if (options != null && options.values.TryGetValue("com.unity.services.core.environment-name", out var env))
                UnityServicesStandIn.EnvironmentName = env as string;
            UnityServicesStandIn.Initialized = true;
            return Task.CompletedTask;
        }
    }

    /// <summary>Host side of the Unity Gaming Services stand-in.</summary>
    public static class UnityServicesStandIn
    {
        static bool hooked;

        /// <summary>True once UnityServices.InitializeAsync was called.</summary>
        public static bool Initialized { get; internal set; }

        /// <summary>The environment name given at initialization (null when none was given).</summary>
        public static string EnvironmentName { get; internal set; }

        /// <summary>The custom events recorded by AnalyticsService.CustomData, in order, with a copy of their data.</summary>
        public static List<(string name, Dictionary<string, object> data)> RecordedEvents { get; } = new List<(string, Dictionary<string, object>)>();

        /// <summary>The acquisition sources recorded by AnalyticsService.AcquisitionSource.</summary>
        public static List<Analytics.AcquisitionSourceParameters> AcquisitionSources { get; } = new List<Analytics.AcquisitionSourceParameters>();

        /// <summary>The file remote config answers from: persistentDataPath/remote-config.json.</summary>
        public static string RemoteConfigPath => Path.Combine(Application.persistentDataPath, "remote-config.json");

        /// <summary>Clears the recorded data and the services' state (also done on EngineStandIn.Reset).</summary>
        public static void Clear()
        {
            EnvironmentName = null;
            RecordedEvents.Clear();
            AcquisitionSources.Clear();
            Initialized = false;
            Authentication.AuthenticationService.instance = null;
            Analytics.AnalyticsService.instance = null;
            RemoteConfig.RemoteConfigService.instance = null;
        }

        internal static void HookReset()
        {
            if (hooked) return;
            hooked = true;
            EngineStandIn.ResetHooks += Clear;
        }
    }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        public static InitializationOptions SetEnvironmentName(this InitializationOptions self, string environmentName)
            => self.SetOption("com.unity.services.core.environment-name", environmentName);
    }
}

namespace Unity.Services.Analytics
{
    public class ConsentCheckException : Exception
    {
        public ConsentCheckException(string message) : base(message)
        {
        }
    }

    public class AcquisitionSourceParameters
    {
        public string Channel { get; set; }
        public string CampaignId { get; set; }
        public string CreativeId { get; set; }
        public string CampaignName { get; set; }
        public string Provider { get; set; }
    }

    public class AnalyticsService
    {
        internal static AnalyticsService instance;

        public static AnalyticsService Instance
        {
            get
            {
                Core.UnityServicesStandIn.HookReset();
                return instance ??= new AnalyticsService();
            }
        }

        /// <summary>No consent is required here: an empty list.</summary>
        public Task<List<string>> CheckForRequiredConsents() => Task.FromResult(new List<string>());

        public void AcquisitionSource(AcquisitionSourceParameters parameters)
            => Core.UnityServicesStandIn.AcquisitionSources.Add(parameters);

        /// <summary>Records the event with a copy of its data (the caller may reuse its dictionary).</summary>
        public void CustomData(string eventName, IDictionary<string, object> eventParams)
            => Core.UnityServicesStandIn.RecordedEvents.Add((eventName,
                eventParams == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventParams)));
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        internal static AuthenticationService instance;

        public static AuthenticationService Instance
        {
            get
            {
                Core.UnityServicesStandIn.HookReset();
                return instance ??= new AuthenticationService();
            }
        }

        public bool IsSignedIn { get; private set; }

        /// <summary>Signs in locally at once.</summary>
        public Task SignInAnonymouslyAsync()
        {
            IsSignedIn = true;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.RemoteConfig
{
    /// <summary>The Remote Config sample's reachability check. The stand-in services are local, so they are always reachable; nothing is probed.</summary>
    public static class Utilities
    {
        public static bool CheckForInternetConnection() => true;
    }

    public enum ConfigOrigin
    {
        Default,
        Cached,
        Remote,
    }

    public struct ConfigResponse
    {
        public ConfigOrigin requestOrigin;
    }

    /// <summary>The fetched settings: key to JSON value.</summary>
    public class RuntimeConfig
    {
        internal Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();

        public bool GetBool(string key, bool defaultValue = false)
        {
            if (key == null || !values.TryGetValue(key, out var v)) return defaultValue;
            switch (v.ValueKind)
            {
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.String: return bool.TryParse(v.GetString(), out var b) ? b : defaultValue;
                default: return defaultValue;
            }
        }
    }

    public class RemoteConfigService
    {
        internal static RemoteConfigService instance;

        public static RemoteConfigService Instance
        {
            get
            {
                Core.UnityServicesStandIn.HookReset();
                return instance ??= new RemoteConfigService();
            }
        }

        public event Action<ConfigResponse> FetchCompleted;

        public RuntimeConfig appConfig { get; private set; } = new RuntimeConfig();

        /// <summary>The environment id set by the game.</summary>
        public string EnvironmentID { get; private set; }

        public void SetEnvironmentID(string environmentID) => EnvironmentID = environmentID;

        /// <summary>
        /// Reads UnityServicesStandIn.RemoteConfigPath (a JSON object of key to value) and raises
        /// FetchCompleted at once: origin Remote with the file's settings, or Default with none when
        /// there is no file. A file that is not a JSON object is logged and gives Default.
        /// </summary>
        public void FetchConfigs<TUser, TApp>(TUser userAttributes, TApp appAttributes)
        {
            var config = new RuntimeConfig();
            var origin = ConfigOrigin.Default;
            string path = Core.UnityServicesStandIn.RemoteConfigPath;
            if (File.Exists(path))
            {
                try
                {
                    using var doc = JsonDocument.Parse(File.ReadAllText(path));
                    if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new FormatException("not a JSON object");
                    foreach (var p in doc.RootElement.EnumerateObject()) config.values[p.Name] = p.Value.Clone();
                    origin = ConfigOrigin.Remote;
                }
                catch (Exception e) when (e is JsonException || e is FormatException || e is IOException)
                {
                    Debug.LogError($"Remote config: cannot read {path}: {e.Message}");
                    config = new RuntimeConfig();
                }
            }
            appConfig = config;
            FetchCompleted?.Invoke(new ConfigResponse { requestOrigin = origin });
        }
    }
}
