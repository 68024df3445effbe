using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace GameCommon.Aptitude {
	public class NumericalReasoningChart {
		public int stemId;
		public string imageUrl;
	}

	[Serializable]
	public class NumericalReasoningChartQuestion : ItemBase {
		/// <summary>
		/// Range 0 to 5 inclusive gives six values, the same as the largest allowed option count.
		/// </summary>
		public const int MIN_ANSWER_VALUE = 0;
		public const int MAX_ANSWER_VALUE = 5;
		public int stemId;
		[Multiline]
		public string questionText;
		public List<string> options;
	}

	public class NumericalReasoningChartQuestionFactory : IItemFactory<NumericalReasoningChartQuestion, int> {

		public NumericalReasoningChartQuestion FromResponseItem(AptitudeResponse.Item item) {
			try {
				JsonUtils.ExpectDictionary(item.data, "root");
				JsonUtils.ExpectDictionaryProperty(item.data, "stem");
				// The stem must be an object holding an integer id.
				var stemId = JsonUtils.ExpectIntProperty(item.data["stem"], "id");
				var questionText = JsonUtils.ExpectStringProperty(item.data, "question");
				// An empty question text rejects the item.
				if(questionText == null || questionText.Length <= 0) {
					throw new ItemParseException("Item has an invalid length of question");
				}

				var options = JsonUtils.ExpectListProperty(item.data, "options");
				var numOptions = options.Count;
				// The 2 to 6 limit counts the raw options, including any that are later dropped as
				// blank.
				if(numOptions < 2 || numOptions > 6) {
					throw new ItemParseException(string.Format("Item has an invalid amount ({0}) of options", options.Count));
				}

				var choices = new List<string>();
				for(var i = 0; i < numOptions; i++) {
					// Trailing whitespace is trimmed and blank options are skipped, so every
					// option after a blank moves down one position.
					var choiceText = JsonUtils.ExpectString((JsonData) options[i], string.Format("option {0}", i)).TrimEnd();
					if(choiceText == string.Empty) {
						continue;
					}
					choices.Add(choiceText);
				}

				var question = new NumericalReasoningChartQuestion();
				question.id = item.id;
				question.options = choices;
				question.stemId = stemId;
				question.questionText = questionText;
				return question;
			} catch(JsonContentException ex) {
				throw new ItemParseException(ex.Message, ex);
			}
		}

		public int AnswerFromString(string answerString) {
			try {
				int value = int.Parse(answerString);
				if(value < NumericalReasoningChartQuestion.MIN_ANSWER_VALUE || value > NumericalReasoningChartQuestion.MAX_ANSWER_VALUE) {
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
