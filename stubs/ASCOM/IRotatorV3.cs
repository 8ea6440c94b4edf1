// Stands in for the ASCOM Platform: the rotator interface that an ASCOM client calls.
using System.Collections;

namespace ASCOM.DeviceInterface
{
    public interface IRotatorV3
    {
        void SetupDialog();
        ArrayList SupportedActions { get; }
        string Action(string actionName, string actionParameters);
        void CommandBlind(string command, bool raw);
        bool CommandBool(string command, bool raw);
        string CommandString(string command, bool raw);
        void Dispose();
        bool Connected { get; set; }
        string Description { get; }
        string DriverInfo { get; }
        string DriverVersion { get; }
        short InterfaceVersion { get; }
        string Name { get; }
        bool CanReverse { get; }
        void Halt();
        bool IsMoving { get; }
        void Move(float Position);
        void MoveAbsolute(float Position);
        float Position { get; }
        bool Reverse { get; set; }
        float StepSize { get; }
        float TargetPosition { get; }
        float MechanicalPosition { get; }
        void MoveMechanical(float Position);
        void Sync(float Position);
    }
}
