// Stand-in for the GameSparks Unity SDK: requests go to the backend stand-in in Backend.cs and are
// answered by the GameSparksUnity component in a later frame, in the order sent.
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameSparks.Core
{
    public static class GS
    {
        public static bool Available { get; internal set; }
    }

    public class GSData
    {
        readonly JObject json;

        internal GSData(JObject json) { this.json = json; }

        // Nested objects as GSData, whole numbers as long.
        public IDictionary<string, object> BaseData => json.Properties().ToDictionary(p => p.Name, p => Value(p.Value));

        static object Value(JToken t) => t switch
        {
            JObject o => new GSData(o),
            JArray a => a.Select(Value).ToList(),
            JValue v => v.Value,
            _ => null
        };

        public List<GSData> GetGSDataList(string key) => (json[key] as JArray)?.OfType<JObject>().Select(o => new GSData(o)).ToList();

        public string JSON => json.ToString(Formatting.None);

        public override string ToString() => JSON;
    }
}

namespace GameSparks.Api.Responses
{
    public class LogEventResponse
    {
        public GSData ScriptData { get; internal set; }
        public GSData Errors { get; internal set; }
        public bool HasErrors => Errors != null;
    }

    public class AuthenticationResponse : LogEventResponse
    {
        public bool? NewPlayer { get; internal set; }
        public string UserId { get; internal set; }
    }
}

namespace GameSparks.Api.Requests
{
    using GameSparks.Api.Responses;

    public class LogEventRequest
    {
        string key;
        readonly JObject attributes = new JObject();

        public LogEventRequest SetEventKey(string eventKey) { key = eventKey; return this; }
        public LogEventRequest SetEventAttribute(string name, string value) { attributes[name] = value; return this; }
        public LogEventRequest SetEventAttribute(string name, long value) { attributes[name] = value; return this; }

        public void Send(Action<LogEventResponse> callback) => GameSparksUnity.Queue(() => callback(Backend.LogEvent(key, attributes)));
    }

    public class DeviceAuthenticationRequest
    {
        string displayName;

        public DeviceAuthenticationRequest SetDisplayName(string name) { displayName = name; return this; }

        public void Send(Action<AuthenticationResponse> callback) => GameSparksUnity.Queue(() => callback(Backend.Authenticate(displayName)));
    }
}

// The SDK's scene component: opens the backend's store when it starts, and each frame answers the
// requests sent in earlier frames.
public class GameSparksUnity : MonoBehaviour
{
    static readonly List<(int frame, Action answer)> requests = new List<(int, Action)>();

    internal static void Queue(Action answer) => requests.Add((UnityPlayer.frameCount, answer));

    void Start()
    {
        GameSparks.Backend.Open();
        // GS.Available turns true as soon as this component starts, with no connection made; in
        // the GameSparks SDK it reflects whether the service is connected.
        GS.Available = true;
    }

    void Update()
    {
        foreach (var request in requests.Where(r => r.frame < UnityPlayer.frameCount).ToList())
        {
            requests.Remove(request);
            UnityPlayer.Catch(() => { request.answer(); return 0; });
        }
    }
}
