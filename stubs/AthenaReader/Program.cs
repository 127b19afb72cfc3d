// Stand-in for the Athena RFID reader device: its HTTP interface, as AthenaReader.cs uses it.
// Usage: AthenaReader <port> <tags file>. Serves http://127.0.0.1:<port>/ until stopped. The tags
// file (see tags.json beside this file) describes the reader and the tags in its field; the state
// that requests set (connection, region, power, antennas, radio settings, modes, GPIO pins,
// antenna tuning, the last measurement) is kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace AthenaReaderStandIn
{
    public static class Program
    {
        private const int connectDelay_ms = 300;
        private const int tuneTime_ms = 1000;

        private static JsonObject device;
        private static readonly object sync = new object();
        private static readonly Dictionary<string, int> settings = new Dictionary<string, int>()
        {
            { "linkFrequency", 6 }, { "encode", 3 }, { "session", 2 }, { "tari", 2 }, { "q", 6 }, { "target", 0 }
        };
        private static readonly Dictionary<string, bool> modes = new Dictionary<string, bool>()
        {
            { "hoppingEnabled", false }, { "continuousMode", false }, { "startReading", false },
            { "singleMeasurementMode", false }, { "continuousWave", false }
        };
        private static string readoutsMode = "SELECTIVE_READING";
        private static string frequencyBand;
        private static int[] power;
        private static int antennaSelection;
        private static DateTime connectedAt = DateTime.MaxValue;
        private static DateTime tuningUntil = DateTime.MinValue;
        private static readonly Dictionary<string, JsonObject> gpioPins = new Dictionary<string, JsonObject>();
        private static JsonObject lastMeasurement;

        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !Int32.TryParse(args[0], out port) || !File.Exists(args[1]))
            {
                Console.Error.WriteLine("usage: AthenaReader <port> <tags file>");
                return 2;
            }

            device = JsonNode.Parse(File.ReadAllText(args[1])).AsObject();
            frequencyBand = (string)device["frequencyBand"];
            bool[] connected = Antennas();
            power = connected.Select(c => (int)device["powerMax"]).ToArray();
            for (int index = 0; index < connected.Length; index++)
            {
                antennaSelection |= connected[index] ? 1 << index : 0;
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Athena reader stand-in listening on http://127.0.0.1:" + port + "/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private static void Serve(HttpListenerContext context)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd().Trim();
            }

            int status = 200;
            string reply;
            lock (sync)
            {
                reply = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, body);
            }
            if (reply == null)
            {
                status = 400;
                reply = "Bad request";
            }

            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = reply.StartsWith("{") || reply.StartsWith("[") ? "application/json" : "text/plain";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>The reply text for one request, or null for a request the reader refuses.</summary>
        private static string Answer(string method, string path, string body)
        {
            if (method == "GET")
            {
                switch (path)
                {
                    case "/configuration/get":
                        return Configuration().ToJsonString();
                    case "/configuration/getFreqBands":
                        return device["frequencyBands"].ToJsonString();
                    case "/configuration/getPowerMinMax":
                        return new JsonObject() { ["MIN"] = (int)device["powerMin"], ["MAX"] = (int)device["powerMax"] }.ToJsonString();
                    case "/configuration/getAntennas":
                        return Antennas().Length.ToString();
                    case "/sensors/last":
                        return (lastMeasurement ?? new JsonObject() { ["timestamp"] = null, ["tags"] = new JsonArray() }).ToJsonString();
                    case "/gpioControl/get":
                        return new JsonObject() { ["pins"] = new JsonArray(gpioPins.Keys.OrderBy(k => k).Select(Pin).ToArray()) }.ToJsonString();
                }
                return null;
            }

            bool on = String.Compare(body, "True", true) == 0;
            int number;
            bool isNumber = Int32.TryParse(body, out number);
            switch (path)
            {
                case "/configuration/readerConnect":
                    connectedAt = on ? DateTime.UtcNow.AddMilliseconds(connectDelay_ms) : DateTime.MaxValue;
                    return "Connect to Reader";
                case "/configuration/startReading":
                    modes["startReading"] = on;
                    return "Reading started: " + Bool(on);
                case "/configuration/hoppingEnabled":
                    modes["hoppingEnabled"] = on;
                    return "Set hopping: " + Bool(on);
                case "/configuration/continuousMode":
                    modes["continuousMode"] = on;
                    return "Set continuous mode: " + Bool(on);
                case "/configuration/singleMeasurementMode":
                    modes["singleMeasurementMode"] = on;
                    return "Set SingleMeasurement Mode to: " + Bool(on);
                case "/configuration/runContinuousWave":
                    modes["continuousWave"] = on;
                    return "Set Continous wave Mode to: " + Bool(on);
                case "/configuration/readoutsMode":
                    if (body != "FIND_AND_READ" && body != "SELECTIVE_READING")
                    {
                        return null;
                    }
                    readoutsMode = body;
                    return "Readout mode changes: " + body;
                case "/configuration/runSingleMeasurement":
                    if (!IsConnected())
                    {
                        return null;
                    }
                    Measure();
                    return "Set Single Measurement execution to " + Bool(on);
                case "/configuration/waitForMeasurement":
                    return "Measurement Done!";
                case "/configuration/freqBand":
                    if (!device["frequencyBands"].AsArray().Any(band => (string)band == body))
                    {
                        return null;
                    }
                    frequencyBand = body;
                    return "Set frequency band: " + body;
                case "/configuration/power":
                    int[] newPower = JsonSerializer.Deserialize<int[]>(body);
                    if (newPower.Length != power.Length || newPower.Any(p => p != 0 && (p < (int)device["powerMin"] || p > (int)device["powerMax"])))
                    {
                        return null;
                    }
                    power = newPower;
                    return "Set power: " + body;
                case "/configuration/antennaSelection":
                    if (!isNumber || number < 0 || number >= (1 << Antennas().Length))
                    {
                        return null;
                    }
                    antennaSelection = number;
                    return "Selected antennas: [" + String.Join(", ", SelectedAntennas()) + "]";
                case "/configuration/session":
                case "/configuration/target":
                case "/configuration/tari":
                case "/configuration/encode":
                case "/configuration/linkFreq":
                case "/configuration/qBegin":
                    if (!isNumber)
                    {
                        return null;
                    }
                    string name = path == "/configuration/linkFreq" ? "linkFrequency" : path == "/configuration/qBegin" ? "q" : path.Substring("/configuration/".Length);
                    settings[name] = number;
                    return "Set " + name + ": " + number;
                case "/configuration/tuneAntenna":
                    tuningUntil = DateTime.UtcNow.AddMilliseconds(tuneTime_ms);
                    return "Tune reader antennas";
                case "/gpioControl/set":
                    JsonObject pin = JsonNode.Parse(body).AsObject();
                    gpioPins[(string)pin["pin"]] = pin;
                    return "OK!";
            }
            return null;
        }

        private static string Bool(bool value)
        {
            return value ? "True" : "False";
        }

        private static bool IsConnected()
        {
            return DateTime.UtcNow >= connectedAt;
        }

        private static bool[] Antennas()
        {
            return device["antennas"].AsArray().Select(a => (bool)a).ToArray();
        }

        private static IEnumerable<int> SelectedAntennas()
        {
            return Enumerable.Range(1, Antennas().Length).Where(port => (antennaSelection & (1 << (port - 1))) != 0);
        }

        /// <summary>A single measurement: every tag of the file that sits on a selected, powered antenna.</summary>
        private static void Measure()
        {
            HashSet<int> selected = new HashSet<int>(SelectedAntennas().Where(port => power[port - 1] > 0));
            JsonArray tags = new JsonArray();
            foreach (JsonNode tag in device["tags"].AsArray())
            {
                if (selected.Contains((int)tag["antennaID"]))
                {
                    tags.Add(tag.DeepClone());
                }
            }
            lastMeasurement = new JsonObject() { ["timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fff"), ["tags"] = tags };
        }

        /// <summary>
        /// An input pin reads high when the file lists it in gpioInputsHigh; an output pin reads the
        /// value last set.
        /// </summary>
        private static JsonNode Pin(string name)
        {
            JsonObject pin = (JsonObject)gpioPins[name].DeepClone();
            if ((string)pin["mode"] == "GPIO_INPUT")
            {
                bool high = device["gpioInputsHigh"].AsArray().Any(p => "GPIO_PIN_" + (int)p + "_" == name);
                pin["value"] = high ? "GPIO_VALUE_1_" : "GPIO_VALUE_0_";
            }
            return pin;
        }

        private static JsonObject Configuration()
        {
            bool tuning = DateTime.UtcNow < tuningUntil;
            bool[] antennas = Antennas();
            return new JsonObject()
            {
                ["frequencyBand"] = frequencyBand,
                ["readTimeUnit"] = "MILLISECONDS",
                ["frequency"] = 902750,
                ["linkFrequency"] = settings["linkFrequency"],
                ["encode"] = settings["encode"],
                ["session"] = settings["session"],
                ["tari"] = settings["tari"],
                ["q"] = settings["q"],
                ["readTime"] = 1000,
                ["target"] = settings["target"],
                ["listSize"] = 0,
                ["availableAntennas"] = antennas.Length,
                ["continuousWaveTime"] = 5000,
                ["continuousWavePower"] = 2000,
                ["power"] = new JsonArray(power.Select(p => (JsonNode)p).ToArray()),
                ["hoppingEnabled"] = modes["hoppingEnabled"],
                ["continuousMode"] = modes["continuousMode"],
                ["startReading"] = modes["startReading"],
                ["singleMeasurementMode"] = modes["singleMeasurementMode"],
                ["certificationMode"] = false,
                ["measurementInProgress"] = false,
                ["readerConnected"] = IsConnected(),
                ["readerUpdating"] = false,
                ["continuousRandomEnabled"] = false,
                ["updatingSW"] = false,
                ["updatingOS"] = false,
                ["autotuning"] = new JsonArray(Enumerable.Range(0, 8).Select(i => (JsonNode)(tuning && i < antennas.Length && antennas[i])).ToArray()),
                ["antennas"] = new JsonArray(antennas.Select(a => (JsonNode)a).ToArray()),
                ["readerApiVersion"] = (string)device["readerApiVersion"],
                ["restApiVersion"] = (string)device["restApiVersion"],
                ["readerFWVersion"] = (string)device["readerFWVersion"],
                ["readerHWVersion"] = (string)device["readerHWVersion"],
                ["readerHWId"] = (string)device["readerHWId"],
                ["readerSerialNumber"] = (string)device["readerSerialNumber"],
                ["measurementMode"] = modes["singleMeasurementMode"] ? "SINGLE" : "CONTINUOUS"
            };
        }
    }
}
