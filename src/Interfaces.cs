namespace Server.Interfaces
{
    /// <summary>
    /// A device the station talks to (robot, ATE, docking station, multimeter).
    /// </summary>
    public interface IDeviceType
    {
    }

    /// <summary>
    /// A robot family's API.
    /// </summary>
    public interface IRobotAPI
    {
    }
}
