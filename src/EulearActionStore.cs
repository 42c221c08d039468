/*
 * Registry of actions keyed by the identifier of each action's definition, with lookups by name,
 * by tag, and by a set of tags. The tag queries use LINQ Where over the dictionary values, so they
 * are evaluated when enumerated and see the store as it is at that time.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi
{
	using TorreVik.Eulear.EulearApi.PropertyItems;
	using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

	internal class EulearActionStore
	{
		private readonly Dictionary<string, EulearAction> eulearActions = new Dictionary<string, EulearAction>();

		public int Count
		{
			get { return eulearActions.Count; }
		}

		public void AddEulearAction(EulearAction action)
		{
			var actionDefinition = action.CreateActionDefinition();
			// Dictionary.Add throws ArgumentException when two actions share a definition
			// identifier.
			eulearActions.Add(actionDefinition.Identifier, action);
		}

		public EulearAction GetEulearActionByName(string actionName)
		{
			// Throws KeyNotFoundException for an unknown name; ContainsEulearActionWithName lets
			// callers check first.
			return eulearActions[actionName];
		}

		public bool ContainsEulearActionWithName(string actionName)
		{
			return eulearActions.ContainsKey(actionName);
		}

		public IEnumerable<EulearAction> GetEulearActionsWithTag(string tag)
		{
			return eulearActions.Values.Where(x => x.GetTags().Contains(tag));
		}

		public IEnumerable<EulearAction> GetEulearActionsWithAllTags(IEnumerable<string> tags)
		{
			var tagsArray = tags as string[] ?? tags.ToArray();
			// An empty tag set yields no actions rather than all of them.
			if (tagsArray.Length == 0)
				return new EulearAction[] { };
			return
				eulearActions.Values.Where(x => tagsArray.Intersect(x.GetTags()).Count() == tagsArray.Length);
		}

		public IEnumerable<PropertyItem> CreatePublicRepresentation()
		{
			return
				eulearActions.Values.Where(x => x.IsPublic()).Select(x => x.CreateActionDefinition()).Cast<PropertyItem>();
		}
	}
}
