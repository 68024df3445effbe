/*
 * Defines a comprehension question (a passage, a question and its choices) and a factory that
 * builds it from JSON item data and converts answers between int and string. The "stem" dictionary
 * supplies the passage id, title, intro and text, while "question" and "options" sit at the root.
 * All strings are trimmed at the end. JSON content errors are rewrapped as ItemParseException, so
 * callers handle one exception type.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace GameCommon.Aptitude {
	[Serializable]
	public class VerbalReasoningComprehension : ItemBase {
		/// <summary>
		/// Answers are choice indices, and AnswerFromString accepts only 0 through 3.
		/// </summary>
		public const int MIN_ANSWER_VALUE = 0;
		public const int MAX_ANSWER_VALUE = 3;
		public string passageTitle;
		[Multiline]
		public string passageIntro;
		[Multiline]
		public string passageText;
		public int passageId;
		[Multiline]
		public string questionText;
		public string[] choices;
	}

	public class VerbalReasoningComprehensionFactory : IItemFactory<VerbalReasoningComprehension, int> {

		public VerbalReasoningComprehension FromResponseItem(AptitudeResponse.Item responseItem) {
			try {
				JsonUtils.ExpectDictionary(responseItem.data, "root");

				JsonUtils.ExpectDictionaryProperty(responseItem.data, "stem");
				var stemId = JsonUtils.ExpectIntProperty(responseItem.data["stem"], "id", "stem");
				var passageTitle = JsonUtils.ExpectStringProperty(responseItem.data["stem"], "title", "stem").TrimEnd();
				var passageIntro = JsonUtils.ExpectStringProperty(responseItem.data["stem"], "intro", "stem").TrimEnd();
				var passageText = JsonUtils.ExpectStringProperty(responseItem.data["stem"], "text", "stem").TrimEnd();

				var questionText = JsonUtils.ExpectStringProperty(responseItem.data, "question").TrimEnd();
				var options = JsonUtils.ExpectListProperty(responseItem.data, "options");
				var choices = new List<string>();
				for(var i = 0; i < options.Count; i++) {
					var choiceText = JsonUtils.ExpectString((JsonData) options[i], string.Format("option {0}", i)).TrimEnd();
					// Blank options, including whitespace-only ones after TrimEnd, are dropped.
					// Four options with one blank therefore yield three choices, and any later
					// indices shift down.
					if(choiceText == string.Empty) {
						continue;
					}
					choices.Add(choiceText);
				}

				// Counts only the kept choices: two, three or four pass, so a single kept choice
				// or five kept choices throw.
				if(choices.Count < 2 || choices.Count > 4) {
					throw new ItemParseException("There must be more than 1 and less than 4 options.");
				}

				// Copies the list into an array in the same order, so each choice index matches
				// its position in the kept list.
				string[] choicesArr = new string[choices.Count];
				int index = 0;
				foreach(var c in choices) {
					choicesArr[index] = c;
					index++;
				}

				VerbalReasoningComprehension question = new VerbalReasoningComprehension();
				question.id = responseItem.id;
				question.passageTitle = passageTitle;
				question.passageIntro = passageIntro;
				question.passageText = passageText;
				question.passageId = stemId;
				question.questionText = questionText;
				question.choices = choicesArr;
				return question;
			} catch(JsonContentException ex) {
				throw new ItemParseException(ex.Message, ex);
			}
		}

		public int AnswerFromString(string answerString) {
			try {
				// Non-numeric or overflowing strings are rewrapped below as ItemParseException.
				int value = int.Parse(answerString);
				if(value < VerbalReasoningComprehension.MIN_ANSWER_VALUE || value > VerbalReasoningComprehension.MAX_ANSWER_VALUE) {
					throw new ItemParseException(string.Format("Answer value out of range: {0}", value));
				}
				return value;
			} catch(FormatException ex) {
				throw new ItemParseException(ex.Message, ex);
			} catch(OverflowException ex) {
				throw new ItemParseException(ex.Message, ex);
			}
		}

		public string AnswerToString(int answer) {
			return answer.ToString();
		}
	}
}
