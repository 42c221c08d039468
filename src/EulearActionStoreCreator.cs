/*
 * Builds an action store from module definitions. It gathers the actions each definition creates
 * with the shared params into one list, in definition order. It then registers them one by one
 * with the store.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi
{
	internal class EulearActionStoreCreator
	{
		public EulearActionStoreCreator(ModuleDefinitionParams moduleDefinitionParams, IEnumerable<ModuleDefinition> moduleDefinitions)
		{
			ModuleDefinitionParams = moduleDefinitionParams;
			ModuleDefinitions = moduleDefinitions;
		}

		private ModuleDefinitionParams ModuleDefinitionParams { get; set; }
		private IEnumerable<ModuleDefinition> ModuleDefinitions { get; set; }


		public EulearActionStore CreateEulearActionStore()
		{
			var eulearActionStore = new EulearActionStore();
			var actionList = new List<EulearAction>();
			// Aggregate works here as a loop that appends each definition's actions to the same
			// list and passes the list on.
			ModuleDefinitions.Aggregate(actionList, (list, x) =>
				{
					list.AddRange(x.CreateActions(ModuleDefinitionParams));
					return list;
				});

			foreach (var action in actionList)
			{
				// A duplicate definition identifier from any two modules throws here, and the
				// store is not returned.
				eulearActionStore.AddEulearAction(action);
			}

			return eulearActionStore;
		}
	}
}
