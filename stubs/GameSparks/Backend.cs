// Stand-in for the GameSparks backend and its event scripts, worked out from the events src/
// sends. Its data lives in a JSON file in the working folder, read and written on each request,
// so the client and the panel run one after the other share it. Players are keyed by device.
using System;
using System.IO;
using System.Linq;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks
{
    static class Backend
    {
        const string StoreFile = "GameSparksStore.json";
        static string path = StoreFile;

        internal static void Open() => path = Path.GetFullPath(StoreFile);

        static JObject Load()
        {
            if (!File.Exists(path)) return new JObject();
            using var reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None };
            return JObject.Load(reader);
        }

        static JArray List(JObject o, string name) => (JArray)(o[name] ??= new JArray());

        static JObject Players(JObject store) => (JObject)(store["players"] ??= new JObject());

        /// <summary>
        /// The player is picked by Environment.MachineName rather than by a device id sent with the
        /// request, so every run on one computer, client or panel, signs in as the same player.
        /// </summary>
        static JObject Player(JObject store) => (JObject)Players(store)[Environment.MachineName] ?? throw new InvalidOperationException("the device has not signed in");

        static JObject ById(JArray list, string idField, JToken id)
            => list.OfType<JObject>().FirstOrDefault(o => (long)o[idField] == (long)id) ?? throw new InvalidOperationException($"no {idField} {id}");

        static JObject Pick(JObject o, params string[] fields) => new JObject(fields.Select(f => new JProperty(f, o[f])));

        static GSData Error(string message) => new GSData(new JObject { ["error"] = message });

        internal static AuthenticationResponse Authenticate(string displayName)
        {
            try
            {
                var store = Load();
                var players = Players(store);
                bool isNew = players[Environment.MachineName] == null;
                if (isNew) players[Environment.MachineName] = new JObject { ["userId"] = Guid.NewGuid().ToString("N").Substring(0, 24) };
                var player = Player(store);
                player["displayName"] = displayName;
                File.WriteAllText(path, store.ToString());
                return new AuthenticationResponse { NewPlayer = isNew, UserId = (string)player["userId"] };
            }
            catch (Exception e)
            {
                return new AuthenticationResponse { Errors = Error(e.Message) };
            }
        }

        internal static LogEventResponse LogEvent(string key, JObject a)
        {
            try
            {
                var store = Load();
                var data = new JObject();
                var counters = (JObject)(store["counters"] ??= new JObject());
                var matches = List(store, "matches");
                var tips = List(store, "tips");
                switch (key)
                {
                    case "AddToken":
                        Player(store)["token"] = ((long?)Player(store)["token"] ?? 0) + (long)a["AMOUNT"];
                        break;
                    case "GetToken":
                        data["token"] = Player(store)["token"] ?? JValue.CreateNull();
                        break;
                    case "FetchDrawables":
                        var drawable = matches.OfType<JObject>().Where(m => (long)m["actual"] == 1 && (long)m["drawable"] == 1).ToList();
                        data["matches"] = new JArray(drawable.Select(m => Pick(m, "_id", "flag", "league", "home", "away", "datetime")));
                        data["tips"] = new JArray(tips.OfType<JObject>().Where(t => drawable.Any(m => (long)m["_id"] == (long)t["_idMatch"])));
                        break;
                    case "GetLastCombineID":
                    case "GetLastMatchID":
                    case "GetLastTipID":
                        string counter = char.ToLower(key[7]) + key.Substring(8);
                        data[counter] = new JArray(new JObject { [counter] = counters[counter] ?? 0 });
                        break;
                    case "SetCombineID":
                    case "SetMatchID":
                    case "SetTipID":
                        counters[char.ToLower(key[3]) + key.Substring(4)] = a["ID"];
                        break;
                    case "AddCombinev2":
                        using (var reader = new JsonTextReader(new StringReader((string)a["COMBINE"])) { DateParseHandling = DateParseHandling.None })
                            List(Player(store), "combines").Add(new JObject { ["_idCombine"] = a["ID"], ["combine"] = JObject.Load(reader), ["show"] = 1 });
                        Player(store)["token"] = ((long?)Player(store)["token"] ?? 0) - (long)a["COST"];
                        break;
                    case "FetchCombines":
                        data["result"] = new JArray(List(Player(store), "combines").OfType<JObject>().Where(c => (long)c["show"] == 1).Select(c => Pick(c, "_idCombine", "combine")));
                        break;
                    case "DisableCombine":
                        ById(List(Player(store), "combines"), "_idCombine", a["ID"])["show"] = 0;
                        break;
                    case "Stats":
                    case "Stats2":
                        a["event"] = key;
                        List(store, "stats").Add(a);
                        break;
                    case "AddMatch":
                        matches.Add(new JObject { ["_id"] = a["ID"], ["actual"] = 1, ["drawable"] = 1 });
                        goto case "UpdateMatch";
                    case "UpdateMatch":
                        var match = ById(matches, "_id", a["ID"]);
                        foreach (var p in a.Properties().Where(p => p.Name != "ID")) match[p.Name.ToLower()] = p.Value;
                        break;
                    case "GetActualMatches":
                        data["matches"] = new JArray(matches.OfType<JObject>().Where(m => (long)m["actual"] == 1));
                        break;
                    case "AddTip":
                        tips.Add(new JObject { ["_id"] = a["ID"] });
                        goto case "UpdateTip";
                    case "UpdateTip":
                        var tip = ById(tips, "_id", a["ID"]);
                        tip["_idMatch"] = a["IDMATCH"];
                        tip["tip"] = a["TIP"];
                        tip["odd"] = a["ODD"];
                        break;
                    case "DeleteTip":
                        ById(tips, "_id", a["ID"]).Remove();
                        break;
                    case "GetTipsOfMatch":
                        data["tips"] = new JArray(tips.OfType<JObject>().Where(t => (long)t["_idMatch"] == (long)a["ID"]).Select(t => Pick(t, "_id", "tip", "odd")));
                        break;
                    case "test":
                        data["val"] = a["test"];
                        break;
                    default:
                        return new LogEventResponse { Errors = Error("no event " + key) };
                }
                File.WriteAllText(path, store.ToString());
                return new LogEventResponse { ScriptData = new GSData(data) };
            }
            catch (Exception e)
            {
                return new LogEventResponse { Errors = Error(e.Message) };
            }
        }
    }
}
