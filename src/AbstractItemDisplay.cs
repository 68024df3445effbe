using System.Linq;
using GameCommon;
using GameCommon.Aptitude;
using UnityEngine;

// A sticky note's pattern: the symbols of a step on its 3x3 grid, shown row by row in the items' own codes (size L/S,
// shading B/G/W, symbol type 1-8; "." for an empty place), e.g. "LB1 . . / . . . / . . SW5".
public class AbstractItemDisplay : MonoBehaviour
{
    public TextWrapper text;

    private static readonly AbstractReasoningStep.Direction[] grid =
    {
        AbstractReasoningStep.Direction.NW, AbstractReasoningStep.Direction.N, AbstractReasoningStep.Direction.NE,
        AbstractReasoningStep.Direction.W, AbstractReasoningStep.Direction.CEN, AbstractReasoningStep.Direction.E,
        AbstractReasoningStep.Direction.SW, AbstractReasoningStep.Direction.S, AbstractReasoningStep.Direction.SE,
    };

    public void ShowSymbols(AbstractReasoningStep step)
    {
        var places = grid.Select(direction => step.symbols.FirstOrDefault(symbol => symbol.direction == direction))
            .Select(symbol => symbol == null ? "." : "LS"[(int)symbol.size] + "BGW"[(int)symbol.shading].ToString() + symbol.type)
            .ToArray();
        text.text = string.Empty; // drawn again for each item, the same pattern too
        text.text = string.Join(" / ", Enumerable.Range(0, 3).Select(row => string.Join(" ", places, row * 3, 3)));
    }
}
