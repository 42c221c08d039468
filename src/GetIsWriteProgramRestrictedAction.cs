/*
 * Returns a fixed flag, given to the constructor, as one boolean property item. The device is
 * never queried, so every call on the same instance reports the same value. The action definition
 * holds only the action id. The action has no tags and is public.
 */
using System.Collections.Generic;

using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

namespace TorreVik.Eulear.EulearApi
{
    class GetIsWriteProgramRestrictedAction : EulearAction
    {
        public GetIsWriteProgramRestrictedAction(bool isWriteProgramRestricted)
        {
            IsWriteProgramRestricted = isWriteProgramRestricted;
        }

        public bool IsWriteProgramRestricted { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The constructor flag is passed for both value arguments of CreateBooleanItem, and
            // the item is keyed by the action's output id.
            var isWriteProgramRestrictedCpi = StandardPropertyItemFactories.CreateBooleanItem(
                GetIsWriteProgramRestrictedActionIds.Out.IsWriteProgramRestricted,
                IsWriteProgramRestricted, IsWriteProgramRestricted);

            return new PropertyItem[] { isWriteProgramRestrictedCpi };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(GetIsWriteProgramRestrictedActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }
    }
}
