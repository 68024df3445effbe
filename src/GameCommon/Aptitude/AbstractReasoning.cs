using System;

namespace GameCommon.Aptitude {
  // JSON serializable object, do not rename or otherwise obfuscate any of the
  // fields of these objects.
  [Serializable]
  public class AbstractReasoningStep {
    [Serializable]
    public class SymbolState {
      public Direction direction;
      public Size size;
      public Shading shading;
      public int type;
    }

    public enum Size {
      LARGE, SMALL
    }
    public enum Shading {
      FULL, HALF, EMPTY
    }
    /// <summary>
    /// If these enums are stored as numbers, reordering or inserting values changes the meaning of
    /// saved data.
    /// </summary>
    public enum Direction {
      N, NE, E, SE, S, SW, W, NW, CEN
    }

    public SymbolState[] symbols;
  }

  [Serializable]
  public class AbstractReasoningSequence : ItemBase {
    /// <summary>
    /// Inclusive bounds for an answer value, 0 through 3.
    /// </summary>
    public const int MIN_ANSWER_VALUE = 0;
    public const int MAX_ANSWER_VALUE = 3;

    public AbstractReasoningStep[] values;
    public int missingIndex;
    public AbstractReasoningStep[] choices;
  }
}
