/*
 * Implements IMiniQuest over a map of steps keyed by step id, plus a name, description and
 * item-description list, all set once by the constructor. The quest starts at the step whose key
 * is 0. The map and list are kept as the references passed in, so later changes by the caller show
 * through.
 */
using System.Collections.Generic;

namespace Assets.Resources.Scripts.MiniQuest.Structure
{
    public class MiniQuestImpl : IMiniQuest
    {
        private List<ItemObj> itemsDescriptions;
        private Dictionary<int, MiniStep> gameSteps;

        public MiniQuestImpl(Dictionary<int, MiniStep> gameSteps, string name, string description, List<ItemObj> itemsDescriptions)
        {
            this.gameSteps = gameSteps;
            this.name = name;
            this.description = description;
            this.itemsDescriptions = itemsDescriptions;
        }

        /// <inheritdoc />
        public string name { get; private set; }

        /// <inheritdoc />
        public string description { get; private set; }

        /// <inheritdoc />
        public MiniStep getStartStep()
        {
            return getStep(0);
        }

        /// <inheritdoc />
        public MiniStep getStep(int stepId)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown stepId, so a quest
            // without a step 0 fails in getStartStep.
            return gameSteps[stepId];
        }

        /// <inheritdoc />
        public List<ItemObj> getItemsDescriptions()
        {
            return itemsDescriptions;
        }
    }
}
