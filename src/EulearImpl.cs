/*
 * Builds Device objects for hearing aids reached over a Connection and runs named actions on them.
 * CreateDevice opens the connection, unlocks communications and reads firmware info. It then
 * combines that info with the platform's module definitions to build the property group and action
 * group of a new Device. Each device is kept in a session list with its connection, command
 * histories and action store. ExecuteAction and CloseConnectionForDevice look that session up by
 * device, so a device must come from CreateDevice and must not yet be closed. All
 * platform-specific behaviour comes from the PlatformDefinition looked up for each
 * HearingAidPlatform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.Ezairo;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.Wolverine;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi
{
    internal class EulearImpl
    {
        /// <summary>
        /// Maps each supported platform to the object that supplies its unlock action, firmware
        /// reader, module definitions and module numbers. Voyageur uses its own instance of the
        /// Wolverine definition type. GetPlatformDefinitionFor rejects any other platform value.
        /// </summary>
        private readonly Dictionary<HearingAidPlatform, PlatformDefinition> platformDefinitions = new Dictionary<HearingAidPlatform, PlatformDefinition>()
        {
            { HearingAidPlatform.Ezairo, new EzairoPlatformDefinition() },
            { HearingAidPlatform.Wolverine, new WolverinePlatformDefinition() },
            { HearingAidPlatform.Voyageur, new WolverinePlatformDefinition() }
        };

        private const string PropertiesIdentifier = "properties";
        private const string ActionsIdentifier = "actions";
        /// <summary>
        /// Holds one entry per device that has been created and not yet closed.
        /// GetEulearSessionAssociatedWith searches it in order, by device.
        /// </summary>
        private readonly List<EulearSession> sessions = new List<EulearSession>();

        /// <summary>
        /// On success the connection stays open and belongs to the new session until
        /// CloseConnectionForDevice. If any step after Open throws, the connection is closed and
        /// the original exception is rethrown.
        /// </summary>
        public Device CreateDevice(EulearCreateDeviceParams eulearCreateDeviceParams)
        {
            eulearCreateDeviceParams.Connection.Open();
            try
            {
                return CreateDeviceWithOpenConnection(eulearCreateDeviceParams);
            }
            catch
            {
                eulearCreateDeviceParams.Connection.Close();
                throw;
            }
        }

        private Device CreateDeviceWithOpenConnection(EulearCreateDeviceParams eulearCreateDeviceParams)
        {
            // The unlock command is the first command sent on the newly opened connection, before
            // the firmware read and every later action.
            UnlockComms(eulearCreateDeviceParams);

            var firmwareInfo = ReadFirmware(eulearCreateDeviceParams.Connection, eulearCreateDeviceParams.HearingAidPlatform);
            // The list is materialised once, so the parameter builder, the property creator and
            // the action store creator all work from the same list. Without it, each would
            // enumerate the platform definition again.
            var moduleDefinitions = GetModuleDefinitionsForPlatform(eulearCreateDeviceParams.HearingAidPlatform).ToList();
            var moduleDefinitionParams = CreateModuleDefinitionParams(firmwareInfo, moduleDefinitions,
                GetFirmwareModuleNumbersFor(eulearCreateDeviceParams.HearingAidPlatform), eulearCreateDeviceParams.Options);

            var properties = CreateProperties(moduleDefinitionParams, moduleDefinitions);
            var eulearActionStore = CreateEulearActionStore(moduleDefinitionParams, moduleDefinitions);

            var device = new Device(new PropertyGroup(PropertiesIdentifier, properties),
                new PropertyGroup(ActionsIdentifier, eulearActionStore.CreatePublicRepresentation()));
            // The firmware's program count sizes the default set of history ids.
            var commandHistories = CreateCommandHistories(firmwareInfo.NumPrograms);
            // The session must be registered before the keylock action below. ExecuteAction finds
            // the connection and action store by looking the device up in this list, and would
            // throw otherwise.
            sessions.Add(new EulearSession(device, eulearCreateDeviceParams.Connection, commandHistories, eulearActionStore));

            var keylockAction = eulearCreateDeviceParams.ConnectWithKeylockOff
                ? PropertyItemIds.Framework.KeylockActionIds.Disable.Action
                : PropertyItemIds.Framework.KeylockActionIds.Enable.Action;
            ExecuteAction(keylockAction, device);

            return device;
        }

        /// <summary>
        /// Runs before any session exists. There is no device or action store yet, so both are
        /// passed as null, and a fresh CommandHistories is used and then discarded.
        /// </summary>
        private void UnlockComms(EulearCreateDeviceParams eulearCreateDeviceParams)
        {
            var commsUnlockAction = GetPlatformDefinitionFor(eulearCreateDeviceParams.HearingAidPlatform).CreateCommsUnlockAction();
            var itemGroup = commsUnlockAction.CreateActionDefinition();
            itemGroup[PropertyItemIds.Framework.CommsUnlockActionIds.UnlockKey].AsNumeric().Value = eulearCreateDeviceParams.CommsUnlockKey;
            commsUnlockAction.DoAction(new EulearActionParams(null, itemGroup,
                new DefaultConnectionAgent(eulearCreateDeviceParams.Connection), new CommandHistories(), null));
        }

        /// <summary>
        /// Every default id gets a history in the collection, but only the ids other than
        /// ProgramRAM are switched on here. ProgramRAM keeps whatever IsEnabled value
        /// CommandHistories gives it.
        /// </summary>
        private static CommandHistories CreateCommandHistories(int numPrograms)
        {
            var commandHistoryIds = CommandHistoryIds.DefaultIds(numPrograms).ToList();
            var commandHistories = new CommandHistories(commandHistoryIds);
            // Tests uses this command but never removes it. Hence, it would use a different command number on each run
            // therefore the recordings would not be reusable. Exclude this command so they can be reusable
            foreach (var commandHistoryId in commandHistoryIds.Where(x => x != CommandHistoryIds.ProgramRAM))
            {
                commandHistories[commandHistoryId].IsEnabled = true;
            }
            return commandHistories;
        }

        /// <summary>
        /// An unknown device makes the lookup throw before the list or the connection is touched.
        /// The session is removed before Close, so the device can no longer run actions afterwards.
        /// </summary>
        public void CloseConnectionForDevice(Device device)
        {
            var eulearSession = GetEulearSessionAssociatedWith(device);
            sessions.Remove(eulearSession);
            eulearSession.Connection.Close();
        }

        /// <summary>
        /// The action name must exist both in the session's action store and in the device's
        /// Actions group. The Actions group supplies the item group the action reads its parameters
        /// from. The session's CommandHistories is passed, so every action on this device works
        /// with the same instance.
        /// </summary>
        public IEnumerable<PropertyItem> ExecuteAction(string actionName, Device device)
        {
            var eulearSession = GetEulearSessionAssociatedWith(device);
            var action = eulearSession.EulearActionStore.GetEulearActionByName(actionName);
            var actionItem = device.Actions[actionName];
            return action.DoAction(new EulearActionParams(eulearSession.Device,
                actionItem, new DefaultConnectionAgent(eulearSession.Connection),
                eulearSession.CommandHistories, eulearSession.EulearActionStore));
        }

        private IEnumerable<ModuleDefinition> GetModuleDefinitionsFor(HearingAidPlatform hearingAidPlatform)
        {
            return GetPlatformDefinitionFor(hearingAidPlatform).GetModuleDefinitions();
        }

        /// <summary>
        /// First throws InvalidOperationException when no session holds this device, for example
        /// after CloseConnectionForDevice.
        /// </summary>
        private EulearSession GetEulearSessionAssociatedWith(Device device)
        {
            return sessions.First(x => x.Device == device);
        }

        /// <summary>
        /// Like UnlockComms, this runs without a device, item group or action store.
        /// CreateFirmwareInfo is called only after DoAction has finished on the same action object.
        /// </summary>
        private FirmwareInfo ReadFirmware(Connection connection, HearingAidPlatform hearingAidPlatform)
        {
            var readFirmwareAction = CreateReadFirmwareActionFor(hearingAidPlatform);
            readFirmwareAction.DoAction(new EulearActionParams(null, null,
                new DefaultConnectionAgent(connection), new CommandHistories(), null));
            return readFirmwareAction.CreateFirmwareInfo();
        }

        private IEnumerable<ModuleDefinition> GetModuleDefinitionsForPlatform(HearingAidPlatform hearingAidPlatform)
        {
            return GetModuleDefinitionsFor(hearingAidPlatform);
        }

        private FirmwareModuleNumbers GetFirmwareModuleNumbersFor(HearingAidPlatform hearingAidPlatform)
        {
            return GetPlatformDefinitionFor(hearingAidPlatform).CreateFirmwareModuleNumbers();
        }

        /// <summary>
        /// Decides whether programming is enabled from the firmware modules that no module
        /// definition claims. For example, the firmware might report modules 1, 2 and 5 while the
        /// definitions consume 1 and 2. Then only 5 is unknown, and it is checked against the
        /// platform's program and non-program module numbers.
        /// </summary>
        private ModuleDefinitionParams CreateModuleDefinitionParams(FirmwareInfo firmwareInfo,
            IEnumerable<ModuleDefinition> moduleDefinitions, FirmwareModuleNumbers firmwareModuleNumbers,
            IEnumerable<string> options)
        {
            var reservedModuleNumbers = moduleDefinitions.SelectMany(x => x.GetConsumedModuleNumbers(firmwareInfo)).Distinct();
            var unknownModuleIds = firmwareInfo.ModuleInfoDictionary.Keys.Except(reservedModuleNumbers);

            var firmwareModuleNumbersSupport = new FirmwareModuleNumbersSupport(firmwareModuleNumbers.ProgramModuleNumbers,
                firmwareModuleNumbers.NonProgramModuleNumbers);
            var isProgrammingEnabled = firmwareModuleNumbersSupport.AnyProgramOrUnknownModules(unknownModuleIds);
            return new ModuleDefinitionParams(firmwareInfo, isProgrammingEnabled, options);
        }

        private IEnumerable<PropertyItem> CreateProperties(ModuleDefinitionParams moduleDefinitionParams,
            IEnumerable<ModuleDefinition> moduleDefs)
        {
            var devicePropertiesCreator = new DevicePropertiesCreator(moduleDefinitionParams, moduleDefs);
            return devicePropertiesCreator.CreateProperties();
        }

        private static EulearActionStore CreateEulearActionStore(ModuleDefinitionParams moduleDefinitionParams,
            IEnumerable<ModuleDefinition> moduleDefs)
        {
            var eulearActionStoreCreator = new EulearActionStoreCreator(moduleDefinitionParams, moduleDefs);
            return eulearActionStoreCreator.CreateEulearActionStore();
        }

        private ReadFirmwareAction CreateReadFirmwareActionFor(HearingAidPlatform hearingAidPlatform)
        {
            return GetPlatformDefinitionFor(hearingAidPlatform).CreateReadFirmwareAction();
        }

        /// <summary>
        /// The explicit check gives an unsupported platform an error message that names it, instead
        /// of the dictionary's KeyNotFoundException.
        /// </summary>
        private PlatformDefinition GetPlatformDefinitionFor(HearingAidPlatform hearingAidPlatform)
        {
            if (!platformDefinitions.ContainsKey(hearingAidPlatform))
            {
                throw new InvalidOperationException($"Unsupported hearing aid platform '{hearingAidPlatform}'");
            }
            return platformDefinitions[hearingAidPlatform];
        }
    }
}
