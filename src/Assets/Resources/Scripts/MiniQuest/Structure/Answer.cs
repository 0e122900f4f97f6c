/*
 * Holds one selectable answer of a quest step: its id, display text, a condition string and a
 * callback that receives a list of changed items.
 */
using System;
using System.Collections.Generic;

namespace Assets.Resources.Scripts.MiniQuest.Structure
{
    public class Answer
    {
        public Answer(int id, string text, Action<List<ChangedItemObj>> action, string condition)
        {
            this.id = id;
            this.text = text;
            this.action = action;
            this.condition = condition;
        }

        public int id { get; set; }
        public Action<List<ChangedItemObj>> action { get; set; }
        public string text { get; set; }
        public string condition { get; set; }
    }
}
