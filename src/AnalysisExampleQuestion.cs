/*
 * Serializable data for one example of a chart-based numerical reasoning question: the item, its
 * chart image, and separate answer instructions for mobile and desktop.
 */
using System;
using GameCommon.Aptitude;
using UnityEngine;

[Serializable]
public class AnalysisExampleQuestion
{
    public NumericalReasoningChartQuestion item;
    public Sprite chartImage;
    public InstructionController answerMobileInstructions;
    public InstructionController answerDesktopInstructions;
}
