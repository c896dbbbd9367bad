// Stand-in for the VideoXpert SDK's VXSystem: one VX system read from the JSON file named by VXSDK_STANDIN_FILE (host,
// port, users, host device, devices). Situations, data objects and injected events live in memory while the process
// runs; each injected event is also appended as one JSON line to the file named by VXSDK_EVENTS_FILE (when set).
// No licence logic: the SDK key is not checked and devices carry only the licensed features the file lists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace VxSdkNet
{
    using Filter = Dictionary<Filters.Value, string>;

    public class VXSystem : IDisposable
    {
        internal class Server
        {
            public string Host;
            public int Port;
            public Device HostDevice;
            public List<User> Users = new List<User>();
            public List<Device> Devices = new List<Device>();
            public List<NewSituation> Situations = new List<NewSituation>();
            public List<DataObject> DataObjects = new List<DataObject>();
            public List<NewEvent> Events = new List<NewEvent>();
        }

        private static readonly Dictionary<string, Server> Servers = new Dictionary<string, Server>();
        private readonly Server _server;
        private readonly string _host;
        private readonly int _port;

        public event Action<InternalEvent> InternalEvent;

        public User Currentuser { get; private set; }
        public Device HostDevice => Currentuser == null ? null : _server.HostDevice;

        public VXSystem(string ip, int port, bool useSsl, string sdkKey)
        {
            var file = Path.GetFullPath(Environment.GetEnvironmentVariable("VXSDK_STANDIN_FILE") ?? throw new InvalidOperationException("VXSDK_STANDIN_FILE is not set"));

            lock (Servers)
            {
                if (!Servers.TryGetValue(file, out _server))
                {
                    Servers[file] = _server = JsonConvert.DeserializeObject<Server>(File.ReadAllText(file));
                    _server.Devices.ForEach(d => d.DataSources.ForEach(s => s.HostDevice = d));
                }
            }

            _host = ip;
            _port = port;
        }

        public Results.Value Login(string username, string password) => Login(u => password != null && u.Name == username && u.Password == password);

        public Results.Value Login(string token) => Login(u => token != null && u.Token == token);

        private Results.Value Login(Func<User, bool> match)
        {
            if (!string.Equals(_host, _server.Host, StringComparison.OrdinalIgnoreCase) || _port != _server.Port)
                return Results.Value.SESSION_ERROR;

            Currentuser = _server.Users.FirstOrDefault(match);
            return Currentuser == null ? Results.Value.UNAUTHORIZED : Results.Value.SUCCESS;
        }

        public void Logout() => Currentuser = null;

        public void Dispose() => Logout();

        public List<Device> GetDevices(Filter filters) => _server.Devices.Where(d => Currentuser != null && d.Matches(filters)).ToList();

        public List<DataSource> GetDataSources(Filter filters) => GetDevices(null).SelectMany(d => d.GetDataSources(filters)).ToList();

        public List<NewSituation> GetSituations(Filter filters) =>
            _server.Situations.Where(s => Currentuser != null && Matches(filters, k => k == Filters.Value.DEVICE_TYPE ? s.Type : null)).ToList();

        public Results.Value AddSituation(NewSituation situation) => Do(() => _server.Situations.Add(situation));

        public List<DataObject> GetDataObjects(Filter filters) =>
            _server.DataObjects.Where(o => Currentuser != null && (!o.IsPrivate || o.OwnerName == Currentuser.Name)).ToList();

        public Results.Value AddDataObject(NewDataObject obj) => Do(() => _server.DataObjects.Add(new DataObject
            { IsPrivate = obj.IsPrivate, ClientType = obj.ClientType, Data = obj.Data, OwnerName = Currentuser.Name }));

        public Results.Value InjectEvent(NewEvent newEvent) => Do(() =>
        {
            _server.Events.Add(newEvent);
            var file = Environment.GetEnvironmentVariable("VXSDK_EVENTS_FILE");
            if (file != null)
                File.AppendAllText(file, JsonConvert.SerializeObject(newEvent) + "\n");
        });

        private Results.Value Do(Action action)
        {
            lock (_server)
            {
                if (Currentuser == null)
                    return Results.Value.SESSION_ERROR;

                action();
                return Results.Value.SUCCESS;
            }
        }

        internal static bool Matches(Filter filters, Func<Filters.Value, object> prop) =>
            filters == null || filters.All(f => string.Equals(prop(f.Key)?.ToString(), f.Value, StringComparison.OrdinalIgnoreCase));
    }
}
