/*
 * Wires the generic firmware read action to the Wolverine table interpreter, so firmware blocks
 * are requested and decoded in this platform's layout.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal class WolverineReadFirmwareAction : ReadFirmwareAction
    {
        public WolverineReadFirmwareAction()
            : base(new WolverineFirmwareTableInterpreter())
        {
        }
    }
}
