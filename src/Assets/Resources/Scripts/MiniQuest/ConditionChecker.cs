/*
 * Evaluates quest answer conditions written as small boolean formulas over passed steps and held
 * items. processPredicates normalizes the text, then replaces each predicate token with 1 or 0.
 * evaluateString hands the resulting arithmetic to NCalc, and checkCondition treats any result
 * above zero as true. The Russian words for "or" and "and" become + and *, so OR works as a sum
 * and AND as a product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Resources.Scripts.Utils;
using NCalc;

namespace Assets.Resources.Scripts.MiniQuest
{
	public class ConditionChecker
	{
		
		public static bool checkCondition(string condition,
			List<int> stepsPassed,
			List<ChangedItemObj> itemsHave,
			List<ItemObj> itemDescriptions)
		{
			// An absent or empty condition always passes. For example, "S3 и !S4" with only step 3
			// passed becomes "1*1", evaluates to 1, and is true.
			if (condition == null || condition == string.Empty)
			{
				return true;
			}
			return evaluateString(processPredicates(stepsPassed, itemsHave, itemDescriptions, condition)) > 0;		
		}
		
		
		/// <summary>
		/// Find must occur in Source; otherwise IndexOf yields -1 and Remove throws. Tokens are
		/// replaced left to right, so the first remaining occurrence is the token just reached.
		/// </summary>
		private static string replaceFirstOccurrence(string Source, string Find, string Replace)
		{
			int Place = Source.IndexOf(Find);
			return Source.Remove(Place, Find.Length).Insert(Place, Replace);
		}
		
		private static string processPredicates(List<int> stepsPassed, List<ChangedItemObj> itemsHave, List<ItemObj> itemDescriptions, string condition)
		{
			string result = getFixedText(condition);
			// Splitting on brackets and operators leaves only predicate tokens, S<step> or I<item
			// id>[:amount], each optionally prefixed with '!'. Any token not starting with S is
			// read as an item.
			string[] tokens = result.Split(new[] { '(', ')', '*', '+' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string token in tokens)
			{
				bool negation = token[0] == '!';
				if (token.Replace("!", string.Empty)[0] == 'S')
				{
					string bareToken = token.Replace("!", string.Empty).Replace("S", string.Empty);
					int numberBareToken = Convert.ToInt32(bareToken);
					bool contains = stepsPassed.Contains(numberBareToken);
					// Writes 1 when the step was passed and the token is not negated, or when the
					// step was not passed and the token is negated.
					result = replaceFirstOccurrence(result, token, negation == !contains ? "1" : "0");
				}
				else
				{
					string bareToken = token.Replace("!", string.Empty).Replace("I", string.Empty);
					int substringIndex;
					if (bareToken.IndexOf(":", StringComparison.Ordinal) == -1)
					{
						substringIndex = bareToken.Length;
					}
					else
					{
						substringIndex = bareToken.IndexOf(":", StringComparison.Ordinal);
					}
					// The item id is the number before ':'. The id is resolved to a description,
					// an unknown id throws, and the held item is then matched by the description's
					// name.
					int id = Convert.ToInt32(bareToken.Substring(0, substringIndex));
					ItemObj itemDescription = itemDescriptions.FirstOrDefault(obj => obj.id == id);
					if (itemDescription == null)
					{
						throw new Exception("Description for item not found by id: " + id + ", condition: " + condition);
					}
					ChangedItemObj presentItem = itemsHave.FirstOrDefault(obj => obj.name == itemDescription.name);
					// For a negated token: an absent item gives 1, and a present singular item
					// gives 0. A countable item gives 1 only when it holds fewer than the amount,
					// or holds exactly zero when no amount is given. For example, "!I4:3" with 2
					// held gives 1.
					if (negation)
					{
						string presentStatus;
						if (presentItem == null)
						{
							presentStatus = "1";
						} 
						else if (itemDescription.isSingular())
						{
							presentStatus = "0";
						}
						else
						{
							int amount = getAmountOfItemFromPredicat(token);
							if (amount == 0)
							{
								presentStatus = presentItem.number == 0 ? "1" : "0";
							}
							else
							{
								presentStatus = presentItem.number < amount ? "1" : "0";
							}
						}
						result = replaceFirstOccurrence(result, token, presentStatus);
					}
					else
					{
						// For a plain token: an absent item gives 0, and a present singular item
						// gives 1. A countable item needs at least the amount; without ':' the
						// amount is 0, so any held count passes.
						if (presentItem == null)
						{
							result = replaceFirstOccurrence(result, token, "0");
						}
						else if (itemDescription.isSingular())
						{
							result = replaceFirstOccurrence(result, token, "1");
						}
						else
						{
							int amount = getAmountOfItemFromPredicat(token);
							result = replaceFirstOccurrence(result, token,
								presentItem.number >= amount ? "1" : "0");
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns 0 when the predicate has no ':', otherwise the number after the first ':'. If
		/// that text is not an integer, the error is logged and 1 is returned.
		/// </summary>
		private static int getAmountOfItemFromPredicat(string predicate)
		{
			int amount = 1;
			int colonIndex = predicate.IndexOf(":", StringComparison.Ordinal);
			if (colonIndex == -1)
			{
				return 0;
			}
			string amountString = predicate.Substring(colonIndex+1, predicate.Length-(colonIndex+1));
			try
			{
				amount = Convert.ToInt32(amountString);
			}
			catch (Exception)
			{
				SimpleLogger.Error("Can't convert token in predicate: " + predicate + ", token: " + amountString);
			}

			return amount;
		}
		
		private static string getFixedText(string text)
		{
			// The word for "or" must be replaced before the letter for "and", because the word
			// contains that letter and would otherwise be broken apart.
			text = text.Replace("или", "+");
			text = text.Replace('и', '*');
			text = text.Replace("\n", string.Empty);
			text = text.Replace(" ", string.Empty);
			return text;
		}
		
		public static int evaluateString(string text)
		{
			try
			{
				Expression expression = new Expression(text);
				// The result is unboxed to int; any parse, evaluation or cast failure is rethrown
				// wrapped in a formula error.
				return (int)expression.Evaluate();
			}
			catch (Exception e)
			{
				throw new Exception("Неправильно записана формула. ", e);
			}
		}
	}
}
