/*
 * Parses an aptitude response item's JSON into an abstract-reasoning sequence. The "sequence" list
 * holds four steps and the "options" list holds four candidate steps, and a fifth empty step is
 * added and marked as missing. Each step is a list of nine grid cells: a cell's position gives its
 * direction, and its three-character label gives size, shading and a type digit. ParseStepState
 * checks each step, and JSON structure errors are rewrapped as ItemParseException. Answers are
 * converted to and from strings as plain integers, checked against the sequence's answer range.
 */
using System;
using System.Collections.Generic;
using LitJson;

namespace GameCommon.Aptitude
{
    public class AbstractReasoningSequenceFactory : IItemFactory<AbstractReasoningSequence, int>
    {
        /// <summary>
        /// Maps a cell's position 0–8 in a step's nine-value list to a compass direction, reading
        /// the 3x3 grid row by row from the top left, so position 4 is the centre and 8 the bottom
        /// right.
        /// </summary>
        private static readonly Dictionary<int, AbstractReasoningStep.Direction> directions;
        static AbstractReasoningSequenceFactory()
        {
            directions = new Dictionary<int, AbstractReasoningStep.Direction>
            {
                { 0, AbstractReasoningStep.Direction.NW },
                { 1, AbstractReasoningStep.Direction.N },
                { 2, AbstractReasoningStep.Direction.NE },
                { 3, AbstractReasoningStep.Direction.W },
                { 4, AbstractReasoningStep.Direction.CEN },
                { 5, AbstractReasoningStep.Direction.E },
                { 6, AbstractReasoningStep.Direction.SW },
                { 7, AbstractReasoningStep.Direction.S },
                { 8, AbstractReasoningStep.Direction.SE },
            };
        }
        /// <summary>
        /// Keyed by the first label character; any other letter is rejected by ParseStepState.
        /// </summary>
        private static readonly Dictionary<char, AbstractReasoningStep.Size> sizes = new Dictionary<char, AbstractReasoningStep.Size>
        {
            { 'S', AbstractReasoningStep.Size.SMALL },
            { 'L', AbstractReasoningStep.Size.LARGE },
        };

        /// <summary>
        /// Keyed by the second label character; any other letter is rejected.
        /// </summary>
        private static readonly Dictionary<char, AbstractReasoningStep.Shading> shadings = new Dictionary<char, AbstractReasoningStep.Shading>
        {
            { 'B', AbstractReasoningStep.Shading.FULL },
            { 'G', AbstractReasoningStep.Shading.HALF },
            { 'W', AbstractReasoningStep.Shading.EMPTY },
        };

        /// <summary>
        /// Builds one step from a list of exactly nine cells; null cells are skipped, so the result
        /// holds only occupied cells, each carrying its direction instead of its position.
        /// description only feeds error messages. Example: ["LB3", then eight nulls] gives a single
        /// symbol with direction NW, size LARGE, shading FULL and type 3.
        /// </summary>
        private static AbstractReasoningStep ParseStepState(JsonData jsonData, string description)
        {
            var labels = JsonUtils.ExpectList(jsonData, description);
            if (labels.Count != 9)
            {
                throw new ItemParseException(string.Format("{0} does not have 9 values.", description));
            }

            var symbols = new List<AbstractReasoningStep.SymbolState>();

            for (int ii = 0; ii < 9; ++ii)
            {
                if (labels[ii] == null)
                {
                    continue;       // JSON "null" means empty cell
                }
                // A non-null cell must be a string of exactly three characters: size letter,
                // shading letter, type digit.
                string label = JsonUtils.ExpectString((JsonData)labels[ii], string.Format("value {0} in {1}", ii, description));
                if (label.Length != 3)
                {
                    throw new ItemParseException(string.Format("Value {0} in {1}: Expected 3 characters, found {2}", ii, description, label.Length));
                }

                int type;
                try
                {
                    // The third character is parsed on its own, so a letter fails here, while "0"
                    // or "9" parse and are rejected by the range check below; only 1 to 8 pass.
                    type = int.Parse(string.Empty + label[2]);
                }
                catch (FormatException)
                {
                    throw new ItemParseException(string.Format("Value {0} in {1}: Invalid number for type '{2}'", ii, description, label[2]));
                }
                catch (OverflowException)
                {
                    throw new ItemParseException(string.Format("Value {0} in {1}: Number overflow for type '{2}'", ii, description, label[2]));
                }

                if (type > 8 || type < 1)
                {
                    throw new ItemParseException(string.Format("Value {0} in {1}: Unknown type number: '{2}'", ii, description, label[2]));
                }

                if (!sizes.ContainsKey(label[0]))
                {
                    throw new ItemParseException(string.Format("Value {0} in {1}: Unknown size: '{2}'", ii, description, label[0]));
                }

                if (!shadings.ContainsKey(label[1]))
                {
                    throw new ItemParseException(string.Format("Value {0} in {1}: Unknown shading: '{2}'", ii, description, label[1]));
                }

                // direction comes from the loop index, which is always 0–8, so it needs no check;
                // size and shading were validated just above.
                AbstractReasoningStep.SymbolState symbolState = new AbstractReasoningStep.SymbolState
                {
                    direction = directions[ii],
                    size = sizes[label[0]],
                    shading = shadings[label[1]],
                    type = type,
                };

                symbols.Add(symbolState);
            }

            // The array is sized to the number of occupied cells, which is zero if all nine cells
            // were null.
            var step = new AbstractReasoningStep
            {
                symbols = new AbstractReasoningStep.SymbolState[symbols.Count]
            };

            symbols.CopyTo(step.symbols);

            return step;
        }

        public AbstractReasoningSequence FromResponseItem(AptitudeResponse.Item item)
        {
            try
            {
                JsonUtils.ExpectDictionary(item.data, "root");
                // The sequence must have exactly four steps; more or fewer is a parse error rather
                // than being truncated or padded.
                var sequenceBlocks = JsonUtils.ExpectListProperty(item.data, "sequence");
                if (sequenceBlocks.Count != 4)
                {
                    throw new ItemParseException(string.Format("Expected 4 blocks for sequence, found {0}", sequenceBlocks.Count));
                }

                // Five slots: the four parsed steps plus an empty placeholder at index 4, which
                // missingIndex names as the step to be picked from choices.
                var values = new AbstractReasoningStep[5];
                
                for (int ii = 0; ii < 4; ++ii)
                {
                    values[ii] = ParseStepState((JsonData)sequenceBlocks[ii], string.Format("Sequence at index {0}", ii));
                }
                values[4] = new AbstractReasoningStep
                {
                    symbols = new AbstractReasoningStep.SymbolState[] {}
                };

                var optionBlocks = JsonUtils.ExpectListProperty(item.data, "options");
                if (optionBlocks.Count != 4)
                {
                    throw new ItemParseException(string.Format("Expected 4 blocks for options, found {0}", optionBlocks.Count));
                }

                var choices = new AbstractReasoningStep[4];
                
                for (int ii = 0; ii < 4; ++ii)
                {
                    choices[ii] = ParseStepState((JsonData)optionBlocks[ii], string.Format("Options at index {0}", ii));
                }

                // id is copied from the response item; ItemBuffer keys answers and filters resent
                // items by it.
                var sequence = new AbstractReasoningSequence
                {
                    id = item.id,
                    values = values,
                    missingIndex = 4,
                    choices = choices,
                };

                return sequence;
            }
            catch (JsonContentException ex)
            {
                // JSON structure errors from the JsonUtils checks are rewrapped so callers handle
                // one exception type.
                throw new ItemParseException(ex.Message, ex);
            }
        }

        public int AnswerFromString(string answerString)
        {
            try
            {
                // "2" gives 2; non-numeric text or a number outside int range becomes
                // ItemParseException through the catches below, as does any value outside
                // MIN_ANSWER_VALUE..MAX_ANSWER_VALUE.
                int ret = int.Parse(answerString);
                if (ret < AbstractReasoningSequence.MIN_ANSWER_VALUE || ret > AbstractReasoningSequence.MAX_ANSWER_VALUE)
                {
                    throw new ItemParseException(string.Format("Answer value out of range: {0}", ret));
                }
                return ret;
            }
            catch (FormatException ex)
            {
                throw new ItemParseException(ex.Message, ex);
            }
            catch (OverflowException ex)
            {
                throw new ItemParseException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Inverse of AnswerFromString for in-range values; ItemBuffer uses it both when writing
        /// answers to the file and when submitting them.
        /// </summary>
        public string AnswerToString(int answer)
        {
            return answer.ToString();
        }
    }
}
