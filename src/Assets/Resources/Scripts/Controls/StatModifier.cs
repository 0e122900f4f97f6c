/*
 * Collects, by name, the stat and item values to check and the changes to apply, keeping them in
 * four dictionaries. Each builder method adds an entry and returns this so that calls can be
 * chained, and reset empties all four maps so the object can be reused.
 */
using System.Collections.Generic;
using Assets.Resources.Scripts.GameObjects;


namespace Assets.Resources.Scripts.Controls {
    public class StatModifier {
        /// <summary>
        /// Maps a stat name to the amount it changes by. The TStats overloads use the enum name as
        /// the key, so they share keys with the string overload.
        /// </summary>
        public IDictionary<string, int> changedStats=new Dictionary<string, int>();
        /// <summary>
        /// Maps a stat name to the value it is checked against.
        /// </summary>
        public IDictionary<string, int> checkingStats=new Dictionary<string, int>();
        public IDictionary<string, int> checkingItems=new Dictionary<string, int>();
        public IDictionary<string, int> changedItems=new Dictionary<string, int>();
        private int failedConditions;

        public StatModifier(){
        }

        public bool exec(){
            failedConditions = 0;
            if (failedConditions == 0) {
                return true;
            }
            return false;
        }

        public IDictionary<string, int> getCheckingStats() {
            return checkingStats;
        }

        public IDictionary<string, int> getCheckingItems() {
            return checkingItems;
        }

        public IDictionary<string, int> getChangedStats() {
            return changedStats;
        }

        /// <summary>
        /// Stores the negated value as the check and the raw value as the change. For example,
        /// value -3 becomes a check of 3 and a change of -3. Dictionary.Add throws
        /// ArgumentException on a key that is already present, so each stat can go into each map
        /// only once until reset.
        /// </summary>
        public StatModifier checkAndChangeStat(TStats statName, int value){
            checkingStats.Add(statName.ToString(), -value);
            changedStats.Add(statName.ToString(), value);
            return this ;
        }

        public StatModifier checkStat(TStats statName, int value){
            checkingStats.Add(statName.ToString(), value);
            return this ;
        }

        public StatModifier checkItem(string itemName, int value){
            checkingItems.Add(itemName, value);
            return this ;
        }

        public StatModifier changeStat(TStats statName, int value){
            changedStats.Add(statName.ToString(), value);
            return this ;
        }

        /// <summary>
        /// Takes any string as the key, so names outside TStats can be used.
        /// </summary>
        public StatModifier changeStat(string statName, int value){
            changedStats.Add(statName, value);
            return this ;
        }

        public StatModifier changeItem(string itemName, int value){
            changedItems.Add(itemName, value);
            return this ;
        }

        /// <summary>
        /// Clears the maps in place, so dictionaries already returned by the getters are emptied as
        /// well.
        /// </summary>
        public StatModifier reset(){
            checkingStats.Clear();
            changedStats.Clear();
            checkingItems.Clear();
            changedItems.Clear();
            return this;
        }

        /// <summary>
        /// Mirrors checkAndChangeStat for items: the check gets -itemValue and the change gets
        /// itemValue, and a repeated name throws.
        /// </summary>
        public StatModifier checkAndChangeItem(string itemName, int itemValue)
        {
            checkingItems.Add(itemName, -itemValue);
            changedItems.Add(itemName, itemValue);
            return this;
        }
    }
}
