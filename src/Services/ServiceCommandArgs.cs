using System;

namespace SupportLib.Services;

public class ServiceCommandArgs : EventArgs
{
    public ServiceCommandArgs(InstallerServiceCommand command, string argument)
    {
        Command = command;
        Argument = argument;
    }
    public InstallerServiceCommand Command { get; }
    public string Argument { get; }
}
