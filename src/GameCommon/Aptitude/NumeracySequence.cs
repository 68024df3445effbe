/*
 * Serializable numeracy item holding its sequence values and the index of the missing one.
 */
using UnityEngine;

namespace GameCommon.Aptitude
{
    [System.Serializable]
    public class NumeracySequence : ItemBase
    {
        public const int MAX_STEP_DIGITS = 3;
        public const int LENGTH = 6;

        public int[] values;
        public int missingIndex;
    }
}
