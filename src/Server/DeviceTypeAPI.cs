using System;
using System.Collections.Generic;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// Base of every device API (robots, ATE bench, docking station, multimeter). Each concrete
    /// API declares its own nested enums (ApiMessageId ...), which the Manager finds by name as
    /// "Server.XxAPI+EnumName".
    /// </summary>
    public abstract class DeviceTypeAPI
    {
        public ConnectionType Connection_type { get; set; }

        public DeviceType Device_type { get; set; }

        public RobotType Robot_type { get; protected set; }

        protected DeviceTypeAPI(ConnectionType connection_type, DeviceType device_type, RobotType robot_type)
        {
            Connection_type = connection_type;
            Device_type = device_type;
            Robot_type = robot_type;
        }

        /// <summary>
        /// One command per member of the API's ApiMessageId enum, named as the member, with its
        /// value as the message id.
        /// </summary>
        public virtual List<ApiMessageCommandType> Build_api_messages()
        {
            List<ApiMessageCommandType> api_messages = new List<ApiMessageCommandType>();
            foreach (KeyValuePair<int, string> api_message in Get_enum_names("ApiMessageId"))
            {
                api_messages.Add(new ApiMessageCommandType(api_message.Value, api_message.Key,
                    new List<string>(), new List<ApiMessageParameterType>()));
            }
            return api_messages;
        }

        /// <summary>
        /// Value to name of an enum nested in the concrete API class; empty when the class has no
        /// enum of that name.
        /// </summary>
        protected Dictionary<int, string> Get_enum_names(string enum_name)
        {
            Dictionary<int, string> names = new Dictionary<int, string>();
            Type enum_type = GetType().GetNestedType(enum_name);
            if (enum_type == null)
                return names;

            foreach (object value in Enum.GetValues(enum_type))
            {
                names[(int)value] = value.ToString();
            }
            return names;
        }
    }
}
