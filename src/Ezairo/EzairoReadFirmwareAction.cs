/*
 * Binds the generic firmware reader to the Ezairo firmware table interpreter.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo
{
    internal class EzairoReadFirmwareAction : ReadFirmwareAction
    {
        public EzairoReadFirmwareAction()
            : base(new EzairoFirmwareTableInterpreter())
        {
        }
    }
}
