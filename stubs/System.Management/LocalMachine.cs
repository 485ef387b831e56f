// Stands in for the WMI provider side of System.Management: builds the instances of the classes the
// Server library queries (Win32_PnPEntity, Win32_SystemDriver, Win32_PnPSignedDriver) from this
// machine — its serial ports, USB descriptors under /sys, loaded kernel modules — and the BLE
// stand-in setting.
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;

namespace System.Management
{
    internal static class Local_machine
    {
        /// <summary>
        /// Device class of serial ports ("Ports").
        /// </summary>
        public const string PORTS_CLASS_GUID = "{4d36e978-e325-11ce-bfc1-08002be10318}";
        public const string BLUETOOTH_CLASS_GUID = "{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}";
        /// <summary>
        /// The BLE stand-in setting, "name=127.0.0.1:port;...", also read by BLELib.
        /// </summary>
        public const string BLE_STANDIN_DEVICES = "BLE_STANDIN_DEVICES";

        /// <summary>
        /// All instances of a class; a class this machine cannot answer throws ManagementException.
        /// </summary>
        public static List<ManagementObject> Instances(string class_name)
        {
            switch (class_name.ToLowerInvariant())
            {
                case "win32_pnpentity":
                    return Pnp_entities();
                case "win32_systemdriver":
                    return System_drivers();
                case "win32_pnpsigneddriver":
                    return Signed_drivers();
                default:
                    throw new ManagementException("Invalid class " + class_name);
            }
        }

        public static string[] Port_names()
        {
            return SerialPort.GetPortNames().Distinct().OrderBy(x => x, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// One entity per serial port, captioned "&lt;description&gt; (&lt;port name&gt;)", plus the BLE
        /// enumerator (service BthLEEnum) when the BLE stand-in setting lists a device.
        /// </summary>
        public static List<ManagementObject> Pnp_entities()
        {
            List<ManagementObject> entities = new List<ManagementObject>();

            foreach (string port in Port_names())
            {
                string tty = Path.GetFileName(port);
                string manufacturer, product;
                Usb_strings(tty, out manufacturer, out product);

                string description;
                if (product != null)
                    description = manufacturer != null && !product.StartsWith(manufacturer) ? manufacturer + " " + product : product;
                else if (tty.StartsWith("ttyUSB"))
                    description = "USB Serial Port";
                else if (tty.StartsWith("ttyACM"))
                    description = "USB Serial Device";
                else
                    description = "Communications Port";

                string caption = description + " (" + port + ")";
                ManagementObject entity = new ManagementObject("Win32_PnPEntity");
                entity.Add("Caption", caption, CimType.String);
                entity.Add("Name", caption, CimType.String);
                entity.Add("Description", description, CimType.String);
                entity.Add("DeviceID", port, CimType.String);
                entity.Add("ClassGuid", PORTS_CLASS_GUID, CimType.String);
                entity.Add("PNPClass", "Ports", CimType.String);
                entity.Add("Manufacturer", manufacturer, CimType.String);
                entity.Add("Service", Tty_driver(tty), CimType.String);
                entities.Add(entity);
            }

            if (Ble_standin_configured())
            {
                ManagementObject enumerator = new ManagementObject("Win32_PnPEntity");
                enumerator.Add("Caption", "Bluetooth LE Enumerator", CimType.String);
                enumerator.Add("Name", "Bluetooth LE Enumerator", CimType.String);
                enumerator.Add("Description", "Bluetooth LE Enumerator", CimType.String);
                enumerator.Add("DeviceID", "BTHLE\\ENUMERATOR", CimType.String);
                enumerator.Add("ClassGuid", BLUETOOTH_CLASS_GUID, CimType.String);
                enumerator.Add("PNPClass", "Bluetooth", CimType.String);
                enumerator.Add("Manufacturer", null, CimType.String);
                enumerator.Add("Service", "BthLEEnum", CimType.String);
                entities.Add(enumerator);
            }
            return entities;
        }

        /// <summary>
        /// The loaded kernel modules (/proc/modules), one driver each; none when that file is absent.
        /// </summary>
        public static List<ManagementObject> System_drivers()
        {
            List<ManagementObject> drivers = new List<ManagementObject>();
            if (!File.Exists("/proc/modules"))
                return drivers;

            foreach (string line in File.ReadAllLines("/proc/modules"))
            {
                // "name size refcount users state address"
                string[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0)
                    continue;
                ManagementObject driver = new ManagementObject("Win32_SystemDriver");
                driver.Add("Name", fields[0], CimType.String);
                driver.Add("Description", fields[0], CimType.String);
                driver.Add("DisplayName", fields[0], CimType.String);
                driver.Add("State", fields.Length > 4 && fields[4] == "Live" ? "Running" : "Stopped", CimType.String);
                drivers.Add(driver);
            }
            return drivers;
        }

        /// <summary>
        /// One signed-driver entry per PnP entity, named by the entity's description.
        /// </summary>
        public static List<ManagementObject> Signed_drivers()
        {
            List<ManagementObject> drivers = new List<ManagementObject>();
            foreach (ManagementObject entity in Pnp_entities())
            {
                ManagementObject driver = new ManagementObject("Win32_PnPSignedDriver");
                driver.Add("DeviceName", entity["Description"], CimType.String);
                driver.Add("DeviceID", entity["DeviceID"], CimType.String);
                driver.Add("DeviceClass", ((string)entity["PNPClass"]).ToUpperInvariant(), CimType.String);
                driver.Add("ClassGuid", entity["ClassGuid"], CimType.String);
                driver.Add("Manufacturer", entity["Manufacturer"], CimType.String);
                drivers.Add(driver);
            }
            return drivers;
        }

        public static bool Ble_standin_configured()
        {
            string setting = Environment.GetEnvironmentVariable(BLE_STANDIN_DEVICES);
            return setting != null && setting.Split(';').Any(x => x.Contains("="));
        }

        /// <summary>
        /// Manufacturer and product strings of the USB device whose interface holds this tty
        /// (/sys/bus/usb/devices/&lt;dev&gt;/&lt;dev&gt;:&lt;cfg&gt;.&lt;if&gt;/[tty/]&lt;tty&gt;); null when it is not a USB port.
        /// </summary>
        private static void Usb_strings(string tty, out string manufacturer, out string product)
        {
            manufacturer = null;
            product = null;
            const string USB_DEVICES = "/sys/bus/usb/devices";
            if (!Directory.Exists(USB_DEVICES))
                return;

            foreach (string device in Directory.GetDirectories(USB_DEVICES).Where(x => !Path.GetFileName(x).Contains(":")))
            {
                foreach (string usb_interface in Directory.GetDirectories(USB_DEVICES).Where(x => Path.GetFileName(x).StartsWith(Path.GetFileName(device) + ":")))
                {
                    if (Directory.Exists(Path.Combine(usb_interface, "tty", tty)) || Directory.Exists(Path.Combine(usb_interface, tty)))
                    {
                        manufacturer = Read_sys_line(Path.Combine(device, "manufacturer"));
                        product = Read_sys_line(Path.Combine(device, "product"));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The kernel driver bound to the tty's device (DRIVER= in its uevent), or null.
        /// </summary>
        private static string Tty_driver(string tty)
        {
            string uevent = Path.Combine("/sys/class/tty", tty, "device", "uevent");
            if (!File.Exists(uevent))
                return null;
            string line = File.ReadAllLines(uevent).FirstOrDefault(x => x.StartsWith("DRIVER="));
            return line?.Substring("DRIVER=".Length);
        }

        private static string Read_sys_line(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
    }
}
