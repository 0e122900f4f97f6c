using System.Collections.Generic;

namespace Assets.Resources.Scripts.MiniQuest.Structure
{
    /// <summary>
    /// A quest's step graph: its steps by id, starting at step 0, and the descriptions of its items.
    /// </summary>
    public interface IMiniQuest
    {
        /// <summary>The quest's name, the same as in the story's list of quests.</summary>
        string name { get; }

        /// <summary>The quest's description.</summary>
        string description { get; }

        /// <summary>The step the quest starts with.</summary>
        MiniStep getStartStep();

        /// <summary>The step with the given id.</summary>
        MiniStep getStep(int stepId);

        /// <summary>The items that the quest's answers can give or take.</summary>
        List<ItemObj> getItemsDescriptions();
    }
}
