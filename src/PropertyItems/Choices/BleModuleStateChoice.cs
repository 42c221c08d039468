/*
 * Defines five fixed BLE module state choices, each carrying an integer Value besides its
 * identifier, and publishes them through AllChoices.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
    public class BleModuleStateChoice : PredefinedChoice<BleModuleStateChoice>
    {
        public static readonly BleModuleStateChoice Sleep = new BleModuleStateChoice("BleModuleState.Sleep", 1);
        public static readonly BleModuleStateChoice Reboot = new BleModuleStateChoice("BleModuleState.Reboot", 0);
        public static readonly BleModuleStateChoice Control = new BleModuleStateChoice("BleModuleState.Control", 2);
        public static readonly BleModuleStateChoice Stream = new BleModuleStateChoice("BleModuleState.Stream", 3);
        public static readonly BleModuleStateChoice ControlAndStream = new BleModuleStateChoice("BleModuleState.ControlAndStream", 4);

        private const string ChoicePrefix = "BleModuleState.";

        private BleModuleStateChoice(string choiceIdentifier, int value)
            : base(choiceIdentifier)
        {
            // Value does not follow list position: Reboot has Value 0 yet sits at position 1 of
            // AllChoices.
            Value = value;
        }

        internal int Value { get; }

        /// <summary>
        /// Static initializers run in textual order, so this runs after the five fields above are
        /// set; moving it higher would hand nulls to the collection.
        /// </summary>
        public static ChoiceReadOnlyCollection<BleModuleStateChoice> AllChoices { get; } = new ChoiceReadOnlyCollection<BleModuleStateChoice>(
            new BleModuleStateChoice[]
            {
                Sleep,
                Reboot,
                Control,
                Stream,
                ControlAndStream
            });
    }
}
