using System;

namespace StanPatDevice
{
    /// <summary>
    /// One job in a device's RequestQueue. Types 1 and 4 call SendFirstCommand with no argument
    /// and go on through SendNextCommand and FinalizeJob; any other type sends ParamFirstCommand
    /// through a SendCommandDelegate. Consecutive jobs of type 3 (load prompt) or 4 are merged.
    /// </summary>
    public class SimScopeRequest
    {
        public DateTime StartJob;
        public DateTime EndJob;
        public Delegate SendFirstCommand;
        public Delegate SendNextCommand;
        public Delegate FinalizeJob;
        public int RequestType;
        public string ParamFirstCommand;

        public SimScopeRequest(StanPatDeviceClass.SendCommandDelegate sendCommand, string command)
            : this(sendCommand, command, 0)
        {
        }

        public SimScopeRequest(StanPatDeviceClass.SendCommandDelegate sendCommand, string command, int type)
        {
            SendFirstCommand = sendCommand;
            ParamFirstCommand = command;
            RequestType = type;
        }

        public SimScopeRequest(StanPatDeviceClass.SendFirstCommandDelegate sendFirstCommand,
                               StanPatDeviceClass.SendNextCommandDelegate sendNextCommand,
                               StanPatDeviceClass.FinalizeJobDelegate finalizeJob,
                               int type)
        {
            SendFirstCommand = sendFirstCommand;
            SendNextCommand = sendNextCommand;
            FinalizeJob = finalizeJob;
            RequestType = type;
        }
    }
}
