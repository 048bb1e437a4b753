/******************************************************************************

    PortManager.cs
    -
        Registers port types, and void duplicates.
    -
    v1.0.0.x

******************************************************************************/

using System;
using System.Collections.Generic;
using System.Linq;
using Eltalor.Windows;

namespace Eltalor.IO
{
    /// <summary>
    /// Manages Current known connections, and provides the ability to generate connections
    /// from a string which defines the port.
    /// </summary>
    public sealed class PortManager
    {
        private class PortTypeEntry
        {
            public Type PortType {get;set;}

            public PortDiscoveryDelegate Discovery { get; set; }
        }

        /// <summary>
        /// Name is "[type] address" and is the key in the port list. ToString uses the port's full
        /// text instead.
        /// </summary>
        public sealed class PortItem
        {
            PortManager owner;

            internal PortItem(PortManager owner, Port port, string type)
            {
                this.owner = owner;
                Port = port;
                PortType = type;
            }

            public Port Port { get; private set; }

            public string PortType { get; private set; }

            public string Name { get { return owner.GetName(Port); } }

            public override string ToString()
            {
                return owner.GetFullName(Port);
            }
        }

        const int SERVICE_TIMER = 1000;

        private Dictionary<string, PortItem> ports = new Dictionary<string, PortItem>();
        private object lockObj = new object();


        private Dictionary<string, PortTypeEntry> regPorts = new Dictionary<string, PortTypeEntry>();
        private Dictionary<Type, string> regPortsByType = new Dictionary<Type, string>();

        
        /// <summary>
        /// Event notification for the connect/Disconnect state
        /// </summary>
        public event EventHandler PortsChanged;
        private TimerEventPump pump;

        public event PortStateChangeEvent IsOpenChanged;

        public PortManager(TimerEventPump pump)
        {
            this.pump = pump;
            AllowAnyPort = true;
            if(this.pump != null)
                this.pump.Add(SERVICE_TIMER, PortService, this, EventArgs.Empty);
        }

        /// <summary>
        /// Propogates IsOpenChanged from contained connections.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="state"></param>
        private void OnIsOpenChanged(object sender, bool state)
        {
            if (IsOpenChanged != null)
                IsOpenChanged(sender, state);
        }

        /// <summary>
        /// Separates the port string into [Type] and Port Parameters.
        /// </summary>
        /// <param name="portString">The port string to break into pieces</param>
        /// <param name="type">The [Type] part of the portString</param>
        /// <param name="opts">The Port Parameters part of the port string</param>
        private static void ParsePortString(string portString, out string type, out string opts)
        {
            type = "";
            opts = "";
            //find the end of the type.
            try
            {
                int ix = portString.IndexOf(']');
                //store the type name
                type = (portString.Substring(1, ix - 1).Trim());
                //if there is anything else, it's options.
                if (portString.Contains(']'))
                    opts = portString.Substring(ix + 1, portString.Length - ix - 1).Trim();
            }
            catch (Exception)
            {
                throw new Exception("Port parameters parse error.");
            }
        }

        private string GetName(Port conn)
        {
            return "[" + GetType(conn) + "] " + conn.Address;
        }

        private string GetFullName(Port conn)
        {
            return "[" + GetType(conn) + "] " + conn.ToString();
        }

        /// <summary>
        /// Throws for any Port subclass that was never registered.
        /// </summary>
        private string GetType(Port conn)
        {
            Type type = conn.GetType();
            if (!regPortsByType.ContainsKey(type))
                throw new Exception("Port type not registered.");

            return regPortsByType[type];
        }

        /// <summary>
        /// Generates a new port and configures it based on portString.
        /// </summary>
        /// <param name="portString">The port definition ( [PortName] [Address] [Options])</param>
        /// <returns></returns>
        public Port Create(string portString)
        {
            string opts, type;
            ParsePortString(portString, out type, out opts);

            if (!regPorts.ContainsKey(type))
                throw new Exception("Port '" + type + "' type not registered.");

            System.Reflection.ConstructorInfo con = 
                regPorts[type].PortType.GetConstructor(new Type[] { typeof(string) });

            Port port = (Port)con.Invoke(new object[] { opts });

            string portName = GetName(port);

            //if this port doesn't exist, create a new port and add it to the list
            if (!ports.ContainsKey(portName))
            {
                if (port != null)
                    AddPort(port, type);
            }
            //otherwise, if it already exists, just return it, but try to configure it 
            //(update with the options (params) string)
            else
            {
                port = ports[portName].Port;
                port.Configure(opts);
            }

            return port;
        }

        /// <summary>
        /// Ports are added as available and their IsOpenChanged is forwarded through this manager.
        /// </summary>
        private void AddPort(Port port, string type)
        {
            PortItem item = new PortItem(this, port, type);
            port.SetAvailablility(true);
            port.IsOpenChanged += new PortStateChangeEvent(OnIsOpenChanged);

            ports.Add(item.Name, item);   
        }

        /// <summary>
        /// Registers a port type provider for system discovery.
        /// </summary>
        /// <param name="type">Type of provider to register</param>
        public void Register(string name, Type type, PortDiscoveryDelegate discoveryDelegate)
        {
            if (!regPorts.ContainsKey(name))
            {
                PortTypeEntry pte = new PortTypeEntry()
                {
                    PortType = type,
                    Discovery = discoveryDelegate
                };

                regPorts.Add(name, pte);
                regPortsByType.Add(type, name);
                PortService(this, EventArgs.Empty);
            }
        }

        private Port[] GetAvailablePorts()
        {
            List<Port> retVal = new List<Port>();
            foreach (var ite in regPorts.Values)
            {
                if (ite.Discovery != null)
                    retVal.AddRange(ite.Discovery());
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// Runs every SERVICE_TIMER ms. It adds newly found ports and flips availability for known
        /// ones, but never removes a port from the list. PortsChanged fires only if something
        /// changed.
        /// </summary>
        private void PortService(object sender, EventArgs args)
        {
            lock (lockObj)
            {
                Port[] ap = GetAvailablePorts();
                
                bool ischanged = false;
                //look for new ports.
                foreach (Port p in ap)
                {
                    PortItem ps = ports.Values.Where(pr => GetName(pr.Port) == GetName(p)).FirstOrDefault();
                    if (ps == null && !ports.ContainsKey(GetName(p)))
                    {
                        AddPort(p, GetType(p));
                        ischanged = true;
                    }
                }

                foreach (var ps in ports.Values)
                {
                    Port p = ap.Where(c => GetName(c) == GetName(ps.Port)).FirstOrDefault();
                    if (ps.Port.IsAvailable && p == null)
                    {
                        ps.Port.SetAvailablility(false);
                        ischanged = true;
                    }
                    else if (!ps.Port.IsAvailable && p != null)
                    {
                        ps.Port.SetAvailablility(true);
                        ischanged = true;
                    }
                }

                if (ischanged)
                    if (PortsChanged != null)
                        PortsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets/Sets whether any new ports are allowed to be registered.
        /// </summary>
        public bool AllowAnyPort { get; set; }

        /// <summary>
        /// All currently known ports.
        /// </summary>
        public PortItem[] Items { get { return ports.Values.ToArray(); } }

        /// <summary>
        /// Returns the IConnection associated with name.
        /// </summary>
        public IConnection this[string name]
        {
            get
            {
                if (!ports.ContainsKey(name))
                    throw new Exception("Port '" + name + "' not found, or not created.");

                return ports[name].Port;
            }
        }

        /// <summary>
        /// Closes all connections.
        /// </summary>
        public void CloseAll()
        {
            PortItem[] items = Items;

            foreach (PortItem c in items)
            {
                c.Port.Close();
            }
        }
    }
}
