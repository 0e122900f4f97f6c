/*
 * Models one quest step as an id, a description and an ordered list of answers. The setters return
 * the step itself, so a step is built by chaining setDescription and addAnswer calls.
 * setDescription must come first, because both addAnswer overloads read the description's length
 * for their log line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Resources.Scripts.Utils;

namespace Assets.Resources.Scripts.MiniQuest.Structure
{
    public class MiniStep
    {
        public int id;

        public MiniStep(int id)
        {
            this.id = id;
            answers = new List<Answer>();
        }

        public string _description { get; set; }
        public IList<Answer> answers { get; set; }

        public string getAnswerTextById(int id)
        {
            // A missing answer list or an unknown id both yield an empty string, but only the
            // unknown id is logged.
            if (answers == null) return string.Empty;
            var answer = answers.FirstOrDefault(obj => obj.id == id);
            // PadRight(10) makes the text at least 10 characters long, so Substring(0, 10) cannot
            // run past a short description.
            if (answer == null)
                SimpleLogger.Error("Error during receiving answer text by id " + id + ", in step with id " + this.id + ", " +
                                   _description.PadRight(10).Substring(0, 10));
            return answer == null ? string.Empty : answer.text;
        }

        public MiniStep setDescription(string description)
        {
            _description = description;
            return this;
        }

        public MiniStep addAnswer(Answer answer)
        {
            answers.Add(answer);
            SimpleLogger.Log(LogType.QUESTS,
                "adding answer " + answer.text + " to screen " + id + ": " +
                _description.Substring(0, Math.Min(20, _description.Length)) + "...");
            return this;
        }


        public MiniStep addAnswer(int id, string text, string condition, Action<List<ChangedItemObj>> action)
        {
            answers.Add(new Answer(id, text, action, condition));
            // Same cap as the other overload: a 7-character description logs all 7 characters, and
            // a 50-character one logs its first 20.
            var symbolsCountForLog = _description.Length <= 20 ? _description.Length : 20;
            SimpleLogger.Log(LogType.QUESTS,
                "adding answer " + text + " to screen " + this.id + ": " + _description.Substring(0, symbolsCountForLog) +
                "...");
            return this;
        }
    }
}
