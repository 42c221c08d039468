/*
 * Decides whether a set of module numbers involves a program module, or any number outside the
 * known non-program list.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi
{
    internal class FirmwareModuleNumbersSupport
    {
        public FirmwareModuleNumbersSupport(IEnumerable<int> knownProgramModuleNumbers, IEnumerable<int> knownNonProgramModuleNumbers)
        {
            KnownProgramModuleNumbers = knownProgramModuleNumbers;
            KnownNonProgramModuleNumbers = knownNonProgramModuleNumbers;
        }

        private IEnumerable<int> KnownProgramModuleNumbers { get; set; }

        private IEnumerable<int> KnownNonProgramModuleNumbers { get; set; }

        public bool AnyProgramOrUnknownModules(IEnumerable<int> moduleNumbers)
        {
            // An empty input returns false, because it has no program numbers and its intersection
            // count of 0 matches its count of 0.
            return AnyProgramModuleNumbers(moduleNumbers) || !AllKnownNonProgramModuleNumbers(moduleNumbers);
        }

        private bool AnyProgramModuleNumbers(IEnumerable<int> moduleNumbers)
        {
            return KnownProgramModuleNumbers.Intersect(moduleNumbers).Any();
        }

        private bool AllKnownNonProgramModuleNumbers(IEnumerable<int> moduleNumbers)
        {
            // Intersect yields distinct values, so repeated input such as {5, 5} counts 1 against
            // 2 and is reported as containing unknown numbers.
            return KnownNonProgramModuleNumbers.Intersect(moduleNumbers).Count() == moduleNumbers.Count();
        }
    }
}
