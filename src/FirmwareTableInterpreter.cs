/*
 * Base for reading firmware tables block by block. A derived class supplies each block's read
 * command and value count and consumes the values, filling a MutableFirmwareInfo owned by this
 * instance, which CreateFirmwareInfo then converts.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
    internal abstract class FirmwareTableInterpreter
    {
        public abstract long GetReadCommandForBlock(int blockId);

        public abstract int GetNumValuesToReadPerBlock();

        public abstract bool HandleReadData(int blockId, IEnumerable<long> values);

        protected MutableFirmwareInfo MutableFirmwareInfo => mutableFirmwareInfo;

        public FirmwareInfo CreateFirmwareInfo()
        {
            return this.MutableFirmwareInfo.CreateFirmwareInfo();
        }

        private readonly MutableFirmwareInfo mutableFirmwareInfo = new MutableFirmwareInfo();
    }
}
