/*
 * Builds the remote-control request that carries a volume word and a program word. DoAction asks
 * the two virtual getters for one word each and sends both in a single write command, with volume
 * first and program second. Subclasses override one or both getters to choose what is requested.
 * Any getter that is not overridden sends ValueDoNotChange.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.RemoteControl
{
    using System.Collections.Generic;
    using PropertyItems;

    internal abstract class EzairoRemoteControlBaseRequestAction : EulearAction
    {
        /// <summary>
        /// Command id for the request write. The remote-control read action uses a different id.
        /// </summary>
        private const int CommandIdWrite = 0x800362;
        /// <summary>
        /// Equal to 2^23 - 1, the largest signed 24-bit value. Each getter returns it unless a
        /// subclass overrides that getter.
        /// </summary>
        private const long ValueDoNotChange = 0x7FFFFF;

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var volumeWord = GetRequestedVolumeWord(eulearActionParams.PropertyToActOn);
            var programWord = GetRequestedProgramWord(eulearActionParams.PropertyToActOn);
            // The device receives the words by position, so the volume word must come before the
            // program word.
            var requestData = new[] { volumeWord, programWord };

            eulearActionParams.ConnectionAgent.SendData(CommandIdWrite, requestData);

            // The request only writes to the device, so the action returns no properties.
            return new PropertyItem[0];
        }

        public override bool IsPublic()
        {
            return true;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        protected virtual long GetRequestedVolumeWord(PropertyItem propertyToActOn)
        {
            return ValueDoNotChange;
        }

        protected virtual long GetRequestedProgramWord(PropertyItem propertyToActOn)
        {
            return ValueDoNotChange;
        }
    }
}
