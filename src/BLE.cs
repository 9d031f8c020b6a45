/*
 * Declares an empty BLE class with no members.
 */
namespace Server
{
    public class BLE
    { }
}
