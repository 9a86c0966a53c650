// Stand-in for the drive and the host's protocols manager (DD.ProtMgr.Architecture): a simulated
// drive loaded from a drive file (registers, identification objects, status word, protocol and
// connection address) that answers the communication services the plug-in calls. Not a real drive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DD.ProtMgr.Architecture;

namespace DD.ProtMgr.Architecture
{
    public interface IProtocolsManagerPort
    {
        object[] Connect();
        void Disconnect();
        bool LockProtocol();
        void ReleaseProtocolLock();
        bool IsInTimeout();
        void SetTimeoutFlag(bool timeout);
        string GetWorkingPhysicalProtocol();
        object[] GetUserConnectionInfoAsObjects();
        void SetUserConnectionInfo(string connectionInfo);
        object[] ExecuteCommunicationService(string serviceId, params object[] arguments);
    }
}

namespace HostStandIn
{
    /// <summary>
    /// A drive behind the protocols manager. Register values and identification objects come from a
    /// drive file:
    /// &lt;Drive online="true" protocol="59629a40-285f-11db-a98b-0800200c9a66" address="1"&gt;
    ///   &lt;Status word="0x0000" velocity="0"/&gt;  (with no Status the drive holds no status word)
    ///   &lt;Object id="0x01" text="ATV32H075N4"/&gt;  &lt;Object id="0x80" words="0x0009 ..."/&gt;
    ///   &lt;Register address="7121" value="0"/&gt;  &lt;Registers start="0xC80" words="3 8 ..."/&gt;
    ///   &lt;Registers start="0xCF8" text="two characters a register"/&gt;
    /// &lt;/Drive&gt;
    /// A Modbus TCP connection address is an IP text; others are numbers.
    /// </summary>
    public class SimulatedDrive : IProtocolsManagerPort
    {
        public const string ModbusTcp = "59629a41-285f-11db-a98b-0800200c9a66";

        private readonly SortedDictionary<byte, byte[]> objects = new SortedDictionary<byte, byte[]>();
        private bool connected;
        private bool locked;
        private bool timeout;

        public SimulatedDrive()
        {
            Registers = new Dictionary<uint, ushort>();
            Writes = new List<KeyValuePair<uint, ushort>>();
            Online = true;
        }

        public bool Online { get; set; }

        public string Protocol { get; set; }

        /// <summary>The address the connection uses: a number, or an IP text for Modbus TCP.</summary>
        public string Address { get; set; }

        /// <summary>The status word; null when the drive holds none.</summary>
        public uint? StatusWord { get; set; }

        public uint Velocity { get; set; }

        public Dictionary<uint, ushort> Registers { get; private set; }

        /// <summary>Every register written, in order.</summary>
        public List<KeyValuePair<uint, ushort>> Writes { get; private set; }

        public bool Connected
        {
            get { return connected; }
        }

        public static SimulatedDrive Load(string driveFile)
        {
            XElement root = XDocument.Load(driveFile).Root;
            SimulatedDrive drive = new SimulatedDrive
            {
                Online = (string)root.Attribute("online") != "false",
                Protocol = (string)root.Attribute("protocol") ?? "59629a40-285f-11db-a98b-0800200c9a66",
                Address = (string)root.Attribute("address") ?? "1"
            };
            XElement status = root.Element("Status");
            if (status != null)
            {
                drive.StatusWord = Number((string)status.Attribute("word") ?? "0");
                drive.Velocity = Number((string)status.Attribute("velocity") ?? "0");
            }
            foreach (XElement item in root.Elements("Object"))
            {
                string text = (string)item.Attribute("text");
                drive.objects[(byte)Number((string)item.Attribute("id"))] = text != null ? Encoding.ASCII.GetBytes(text) : Bytes(Words(item));
            }
            foreach (XElement item in root.Elements("Register"))
            {
                drive.Registers[Number((string)item.Attribute("address"))] = (ushort)Number((string)item.Attribute("value"));
            }
            foreach (XElement item in root.Elements("Registers"))
            {
                uint start = Number((string)item.Attribute("start"));
                ushort[] words = Words(item);
                for (int i = 0; i < words.Length; i++)
                {
                    drive.Registers[start + (uint)i] = words[i];
                }
            }
            return drive;
        }

        public object[] Connect()
        {
            connected = Online;
            return Online ? new object[] { true, string.Empty } : new object[] { false, "The drive does not answer." };
        }

        public void Disconnect()
        {
            connected = false;
        }

        public bool LockProtocol()
        {
            if (locked)
            {
                return false;
            }
            locked = true;
            return true;
        }

        public void ReleaseProtocolLock()
        {
            locked = false;
        }

        public bool IsInTimeout()
        {
            return timeout;
        }

        public void SetTimeoutFlag(bool value)
        {
            timeout = value;
        }

        public string GetWorkingPhysicalProtocol()
        {
            return Protocol;
        }

        public object[] GetUserConnectionInfoAsObjects()
        {
            return string.Equals(Protocol, ModbusTcp, StringComparison.OrdinalIgnoreCase)
                ? new object[] { Address }
                : new object[] { int.Parse(Address, CultureInfo.InvariantCulture) };
        }

        /// <summary>
        /// Takes &lt;MBAddress protocolId=".." address=".."/&gt; or its ipaddress form.
        /// </summary>
        public void SetUserConnectionInfo(string connectionInfo)
        {
            XElement info = XElement.Parse(connectionInfo);
            Protocol = (string)info.Attribute("protocolId") ?? Protocol;
            Address = (string)info.Attribute("address") ?? (string)info.Attribute("ipaddress") ?? Address;
        }

        /// <summary>
        /// Answers { false, null } offline, when not connected, or for anything the drive does not hold.
        /// </summary>
        public object[] ExecuteCommunicationService(string serviceId, params object[] arguments)
        {
            object[] failed = new object[] { false, null };
            if (!Online || !connected)
            {
                timeout = true;
                return failed;
            }
            switch (serviceId)
            {
                case "IocReadObject":
                    {
                        ushort[] words = Read((uint)arguments[0], Convert.ToInt32(arguments[2]) / 2);
                        return words == null ? failed : new object[] { true, Bytes(words) };
                    }
                case "IocWriteObject":
                    {
                        uint index = (uint)arguments[0];
                        byte[] data = (byte[])arguments[2];
                        if (data.Length == 0 || Read(index, data.Length / 2) == null)
                        {
                            return failed;
                        }
                        for (int i = 0; i < data.Length / 2; i++)
                        {
                            ushort word = (ushort)((data[i * 2] << 8) | data[(i * 2) + 1]);
                            Registers[index + (uint)i] = word;
                            Writes.Add(new KeyValuePair<uint, ushort>(index + (uint)i, word));
                        }
                        return new object[] { true, null };
                    }
                case "ReadIdentificationObject":
                    {
                        byte id = (byte)arguments[3];
                        return objects.ContainsKey(id) ? new object[] { true, new object[] { id, objects[id] } } : failed;
                    }
                case "GetIdenticationObjectIds":
                    return new object[] { true, objects.Keys.Cast<object>().ToArray() };
                case "NonConsecutiveRead":
                    {
                        ushort[] addresses = (ushort[])arguments[3];
                        if (addresses.Any(a => !Registers.ContainsKey(a)))
                        {
                            return failed;
                        }
                        return new object[] { true, addresses.Select(a => (object)new object[] { a, Registers[a] }).ToArray() };
                    }
                case "UpdateStatusAndVelocity":
                    return StatusWord == null ? failed : new object[] { true, new object[] { StatusWord.Value, Velocity } };
                default:
                    return failed;
            }
        }

        private ushort[] Read(uint index, int count)
        {
            if (count <= 0 || Enumerable.Range(0, count).Any(i => !Registers.ContainsKey(index + (uint)i)))
            {
                return null;
            }
            return Enumerable.Range(0, count).Select(i => Registers[index + (uint)i]).ToArray();
        }

        private static uint Number(string text)
        {
            text = text.Trim();
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? uint.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : uint.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>The words of a words="..." list, or of a text="..." two characters a word.</summary>
        private static ushort[] Words(XElement item)
        {
            string text = (string)item.Attribute("text");
            if (text != null)
            {
                byte[] characters = Encoding.ASCII.GetBytes(text.Length % 2 == 0 ? text : text + "\0");
                return Enumerable.Range(0, characters.Length / 2).Select(i => (ushort)((characters[i * 2] << 8) | characters[(i * 2) + 1])).ToArray();
            }
            return ((string)item.Attribute("words")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(w => (ushort)Number(w)).ToArray();
        }

        private static byte[] Bytes(ushort[] words)
        {
            return words.SelectMany(w => new[] { (byte)(w >> 8), (byte)w }).ToArray();
        }
    }
}
