/*
 * Declares numeric command codes and the transport contract that sends a message and returns a
 * success flag, the response and a raw preamble.
 */
using System.Collections.Generic;

namespace DalteVik.Catapult
{
    public enum AvailableCommands
    {
        Echo = 1,
        Hello = 2, //CBR
        Queue = 3,
        EXE = 4,//CSOA
        CBQ = 5,
        CBR = 6,
        HEL = 7
    }

    /// <summary>
    /// The names match AvailableCommands but the numbers differ (EXE is 1 here, 4 there), so
    /// convert by name, not by casting.
    /// </summary>
    public enum CSOACommands
    {
        EXE = 1,
        CBQ = 2,
        CBR = 3,
        HEL = 4,
    }



    public interface IZZService
    {
        bool Transmit(string message, out string response, bool binary, AvailableCommands request, out string rawPreamble);
    }
}
