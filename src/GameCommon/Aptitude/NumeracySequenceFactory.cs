/*
 * Parses a numeracy sequence item from its JSON data and converts answers between int and string.
 * The data must be a dictionary whose "sequence" list has exactly NumeracySequence.LENGTH entries.
 * Exactly one entry must be null to mark the gap, and every other entry must be an integer within
 * the digit bound. Any failure surfaces as ItemParseException.
 */
using System;
using LitJson;
using UnityEngine;

namespace GameCommon.Aptitude {
	public class NumeracySequenceFactory : IItemFactory<NumeracySequence, int> {

		public NumeracySequence FromResponseItem(AptitudeResponse.Item item) {
			try {
				JsonUtils.ExpectDictionary(item.data, "root");
				var sequence = JsonUtils.ExpectListProperty(item.data, "sequence");
				if(sequence.Count != NumeracySequence.LENGTH) {
					throw new ItemParseException(string.Format("Expected {0} parts, found {1}", NumeracySequence.LENGTH, sequence.Count));
				}

				int[] values = new int[sequence.Count];
				// Stays null until a null entry is seen; a second null throws, and finding none at
				// all throws after the loop. The gap's slot in values is left at 0.
				int? missingIndex = null;

				for(int i = 0; i < sequence.Count; i++) {
					if(sequence[i] == null) {
						if(missingIndex.HasValue) {
							throw new ItemParseException("More than one missing index was found.");
						}
						missingIndex = i;
					} else {
						int currentValue = JsonUtils.ExpectInt((JsonData) sequence[i], string.Format("value {0} in sequence", i));
						// The bound is plus or minus (10^MAX_STEP_DIGITS − 1); with
						// MAX_STEP_DIGITS of 2, values from -99 to 99 pass.
						if(currentValue < -(Mathf.Pow(10, NumeracySequence.MAX_STEP_DIGITS)-1) || currentValue > Mathf.Pow(10, NumeracySequence.MAX_STEP_DIGITS)-1) {
							throw new ItemParseException(string.Format("Value at index {0} is out of bounds.", i));
						}
						values[i] = currentValue;
					}
				}

				if(!missingIndex.HasValue) {
					throw new ItemParseException("No missing index was found.");
				}

				NumeracySequence seq = new NumeracySequence();
				seq.id = item.id;
				seq.values = values;
				seq.missingIndex = missingIndex.Value;
				return seq;
			} catch(JsonContentException ex) {
				// JSON content errors are rewrapped so callers only need to handle
				// ItemParseException.
				throw new ItemParseException(ex.Message, ex);
			}
		}

		public int AnswerFromString(string answerString) {
			try {
				// Format and overflow errors from parsing are rewrapped below, and the result must
				// pass the same digit bound as the sequence values.
				int value = int.Parse(answerString);
				if(value < -(Mathf.Pow(10, NumeracySequence.MAX_STEP_DIGITS)-1) || value > Mathf.Pow(10, NumeracySequence.MAX_STEP_DIGITS)-1) {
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
