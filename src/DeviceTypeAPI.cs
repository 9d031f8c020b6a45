namespace Server
{
    /// <summary>
    /// Define interface methods fro different peripheral , database , communication protocol
    /// </summary>
    public abstract class DeviceTypeAPI:Server.Interfaces.IDeviceType
    {
        /// <summary>
        /// Devices are treated as a robot unless a subclass passes another type.
        /// </summary>
        public GlobalVariables.DeviceType Device_type;
        public GlobalVariables.ConnectionType Connection_type;
        
        /// <summary>
        /// Subclasses must supply both handlers below; MultimeterAPI runs its incoming handler on
        /// its own thread.
        /// </summary>
        public DeviceTypeAPI(GlobalVariables.ConnectionType connection_type, GlobalVariables.DeviceType device_type = GlobalVariables.DeviceType.Robot)
        {
            Connection_type = connection_type;
            Device_type = device_type;
        }

        /// <summary>
        /// local incoming communication handler, needs to be called and implemented
        /// by the child
        /// </summary>
        /// <returns>nothing</returns>
        public abstract void Incoming_communication_handler();

        /// <summary>
        /// local outgoing communication handler, needs to be called and implemented
        /// by the child
        /// </summary>
        /// <returns>nothing</returns>
        public abstract void Outgoing_communication_handler();

    }
}
